/*
 * Code-behind for a survey page showing answers as buttons; it only loads markup.
 */
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Survey
{
    /// <summary>
    /// Interaction logic for ButtonsLayout.xaml
    /// </summary>
    public partial class ButtonsOneLine
    {
        public ButtonsOneLine()
        {
            InitializeComponent();
        }
    }
}
