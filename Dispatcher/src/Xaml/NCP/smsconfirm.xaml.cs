/*
 * Sends the SMS code the customer typed, together with the payment id stored by the amount page,
 * to confirm a card payment. On success the client's services are paid and the final summary page
 * opens. Otherwise the server's message, or a fixed message by id, is shown, and any exception is
 * logged and shown as a validation error.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.NCP
{
    public partial class SMSConfirm : Page
    {
        public SMSConfirm()
        {
            InitializeComponent();
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowValidationWindow();
            ConfirmNCP(TreepleGroupedInput.Text);
        }

        [OnMethodInvokeAspect]
        private void ConfirmNCP(string code)
        {
            try {
                // If no payment id was stored, GetValueOrDefault sends 0.
                var args = new InConfirmNcpArgs { NcpId = NCPContext.NCPId.GetValueOrDefault(), SmsCode = code};

                using (var paymentsService = ModuleContext.ConnectionManager.PaymentsService) {
                    var result = paymentsService.ConfirmNcp(args);
                    if (result.Result) {
                        // Payment runs only after the server accepts the code, and before the
                        // summary page opens.
                        ModuleContext.PaymentsReceiver.PayClientServices();                        
                        UIDispatcher.LoadFinalPage("MultiplyServices/PaymentSummary");
                    }
                    else {
                        if (!string.IsNullOrEmpty(result.ClientDisplayMessage))
                            UIDispatcher.ShowTextMessageBox(result.ClientDisplayMessage, 20, true, false);
                        else
                            UIDispatcher.ShowTextMessageBox(1756, 20);
                    }
                }
            }
            catch (Exception e) {
                Logger.Error(e.Message, e);
                UIDispatcher.ShowValidationErrorMessage();
            }
        }
    }
}
