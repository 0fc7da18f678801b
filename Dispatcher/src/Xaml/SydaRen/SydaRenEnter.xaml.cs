/*
 * The entry page of this flow, which CountersEnter returns to. It calls
 * RequisitesValidator.CloseKioskLock as soon as its XAML is loaded.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.SydaRen
{
    /// <summary>
    /// Interaction logic for SydaRenEnter.xaml
    /// </summary>
    public partial class SydaRenEnterClass : PageWithAgreement
    {
        public SydaRenEnterClass()
        {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock();
        }
    }
}
