/*
 * Empty start page for the Torvito section; it only loads its XAML, a bare grid.
 */
using System.Windows.Controls;


namespace Dispatcher.Xaml.Torvito
{
    /// <summary>
    /// Interaction logic for Start.xaml
    /// </summary>
    public partial class Start : Dispatcher.Controls.Page
    {
        public Start()
        {
            InitializeComponent();
        }
    }
}
