/*
 * A user control for one tariff entry whose code-behind only loads its XAML.
 */
using System.Windows.Controls;
using Dispatcher.Xaml.SydaRen.Models;

namespace Dispatcher.Xaml.SydaRen
{
    /// <summary>
    /// Interaction logic for TarifInfoItem.xaml
    /// </summary>
    public partial class TarifInfoItem : UserControl
    {
        public TarifInfoItem()
        {
            InitializeComponent();
        }
    }
}
