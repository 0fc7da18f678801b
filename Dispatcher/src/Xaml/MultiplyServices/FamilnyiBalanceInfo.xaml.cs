/*
 * An information page with no data of its own. Back clears the last service's validation and
 * returns to the entry page. Next, DialogAccept and DialogOK all go to the summary or
 * payment-receive page.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for FamilnyjBalanceValidationInfo.xaml
    /// </summary>
    public partial class FamilnyiBalanceInfo : Controls.Page
    {
        public FamilnyiBalanceInfo()
        {
            InitializeComponent();
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The validation is cleared before the entry page loads, the same order the other
            // information pages use on Back.
            Context.ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadEntryPage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
