/*
 * Requires consent before booking through a checkbox whose state is kept in the "chbx_agree"
 * variable as "1" or "0". The constructor restores that state from the current item, so the Next
 * button's enabled state matches the checkbox on a return visit. The click handler keeps the
 * checkbox, the button and the variable in step. Next starts validation, and when it completes the
 * validation page loads.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Dispatcher.Xaml.DrareLin {
    public partial class DrarelinAgreementClass {
        #region Constructor

        public DrarelinAgreementClass() {
            InitializeComponent();
            // If the variable is missing or holds anything other than "1", the box starts
            // unchecked and Next starts disabled.
            var checkBoxVariable = ClientServiceManager.CurrentItem.Variables.FirstOrDefault(var => var.Name == "chbx_agree");
            if (checkBoxVariable != null && checkBoxVariable.Value.ToString() == "1") {
                ChbxAgree.IsChecked = true;
                NextButton.IsEnabled = true;
            } else {
                ChbxAgree.IsChecked = false;
                NextButton.IsEnabled = false;
            }            
        }

        #endregion


        #region Event Handlers           

        private void NextMouseUp(object sender, RoutedEventArgs routedEventArgs) {
            // Runs as a "TicketsBooking" request with OverrideServiceState set; ValidationComplete
            // below loads the validation page when it succeeds.
            RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "TicketsBooking", OverrideServiceState = true });
        }

        #endregion        

        private void ChbxAgreeClick(object sender, RoutedEventArgs e) {
            var isChecked = ChbxAgree.IsChecked.GetValueOrDefault();
            NextButton.IsEnabled = isChecked;
            Variables["chbx_agree"] =  isChecked ? "1" : "0";            
        }

        private void CashReturnConditionsMouseUp(object sender, MouseButtonEventArgs e) {
            UIDispatcher.ShowTextMessageBox(1344, 60);
        }

        private void SaleConditionsMouseUp(object sender, MouseButtonEventArgs e) {
            UIDispatcher.ShowTextMessageBox(1345, 60);
        }

        protected override void ValidationComplete(ValidationParam parameters) {
            UIDispatcher.LoadValidationPage();
        }
    }
}
