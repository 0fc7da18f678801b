/*
 * Contract credentials entry page: the constructor calls RequisitesValidator.CloseKioskLock after
 * building the UI, and rejecting a dialog goes back to the default page with service.
 */
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Invoices
{
    /// <summary>
    /// Interaction logic for CredentialsEnter.xaml
    /// </summary>
    public partial class CredentialsEnterClass
    {
        public CredentialsEnterClass()
        {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock();
        }

        protected override void DialogReject(object sender)
        {
            UIDispatcher.LoadDefaultPageWithService();
        }
    }
}
