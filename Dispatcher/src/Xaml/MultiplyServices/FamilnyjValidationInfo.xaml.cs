/*
 * Information page for a family validation. Back clears the last service's validation and reloads
 * the entry page. Next, DialogAccept and DialogOK all continue to the summary or payment-receive
 * page.
 */
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for FamilnyjValidationInfo.xaml
    /// </summary>
    public partial class FamilnyjValidationInfo : Controls.Page
    {
        public FamilnyjValidationInfo()
        {
            InitializeComponent();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The validation is cleared before navigating, the same order the other information
            // pages use.
            Context.ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadEntryPage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
