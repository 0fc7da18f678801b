/*
 * Empty start page that only loads its markup.
 */
using Dispatcher.Controls;

namespace Dispatcher.Xaml.Dorreto
{
    public partial class DorretoStart : Page
    {
        public DorretoStart()
        {
            InitializeComponent();
        }
    }
}
