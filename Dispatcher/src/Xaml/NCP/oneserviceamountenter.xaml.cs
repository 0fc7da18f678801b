/*
 * Collects a payment amount for a card service, shows the commission and the total, and starts the
 * card payment on the payments service. PayAmount reads and writes the amount kept in
 * ClientService, and each change re-notifies the commission, the total and the range check so
 * their bindings refresh. Pressing Next shows the waiting window and calls StartNCP. StartNCP
 * records the total as cash, stores the returned payment id and message in NCPContext and, on
 * success, opens the SMS confirmation page.
 */
using System;
using System.Windows;

using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;

using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.NCP
{
    public partial class OneServiceAmountEnter : Page
    {
        public OneServiceAmountEnter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the amount lies within the service's limits, with both ends inclusive; a
        /// missing PayMin or PayMax counts as 0.
        /// </summary>
        public bool CanValidate {
            get {
                decimal currentSum = PayAmount;
                return ClientService.Service.Service.PayMin.GetValueOrDefault() <= currentSum && currentSum <= ClientService.Service.Service.PayMax.GetValueOrDefault();
            }
        }

        public decimal PayAmount {
            get { return ClientService.UserMoneyInput.GetValueOrDefault(); }
            set {
                ClientService.UserMoneyInput = value;
                this.NotifyPropertyChanged("PayAmount");
                this.NotifyPropertyChanged("ComissionAmount");
                this.NotifyPropertyChanged("TotalAmount");
                this.NotifyPropertyChanged("CanValidate");
            }
        }

        public decimal TotalAmount {
            // Zero or negative amounts give a total of 0; otherwise, for example, an amount of 100
            // with a commission of 3 gives 103.
            get { return PayAmount > 0 ? PayAmount + ComissionAmount : 0; }
        }

        public decimal ComissionAmount {
            get { return ClientService.CommissionByPaySum(PayAmount); }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowValidationWindow();
            StartNCP();
        }

        [OnMethodInvokeAspect]
        private void StartNCP()
        {
            try {
                // Both cash fields take the total including commission, and they are set before
                // the remote call.
                ClientService.UserMoneyCash = ClientService.TotalCashSum = TotalAmount;

                InStartNcpArgs args = new InStartNcpArgs() {
                    PayAmount = this.PayAmount,
                    CommAmount = ComissionAmount,
                    PayMethodId = (int)ClientServiceContext.PayMethod,
                    Props = new System.Collections.Generic.Dictionary<string, object>() { { "card_number", NCPContext.CardNumber } }
                };

                Logger.InfoFormat("Валидация рекзизитов {0}...", args);

                using (var paymentsService = ModuleContext.ConnectionManager.PaymentsService) {
                    var result = paymentsService.StartNcp(args);
                    Logger.InfoFormat("Результат валидации: {0}", result);

                    // The id and message are stored whether or not the start succeeded; the SMS
                    // confirmation page reads NCPId from here.
                    NCPContext.NCPId = result.NcpId;
                    NCPContext.ClientMessage = result.ClientDisplayMessage;

                    if (result.Result)
                        UIDispatcher.LoadPage("NCP/SMSConfirm", false, false);
                    else {
                        if (!string.IsNullOrEmpty(result.ClientDisplayMessage))
                            UIDispatcher.ShowTextMessageBox(result.ClientDisplayMessage, 20, true, false);
                        else
                            UIDispatcher.ShowTextMessageBox(1755, 20);
                    }
                }
            }
            catch (Exception e) {
                // Any exception from building the request or from the remote call is logged and
                // ends in the generic validation error message.
                Logger.Error(e.Message, e);
                UIDispatcher.ShowValidationErrorMessage();
            }
        }
    }
}
