/*
 * Result page that shows the last service's minimum and maximum payment together with its
 * commission rate. Next, dialog accept and dialog OK all go on to the summary or payment page.
 * Back first clears the last service validation and then returns to the entry page.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using System.Linq;
using System.Windows;

namespace Dispatcher.Xaml.Zalvetia
{
    public partial class ZalvetiaResultClass : Page
    {
        public ZalvetiaResultClass()
        {
            this.InitializeComponent();
        }

        private void ZalvetiaResultLoaded(object sender, RoutedEventArgs e)
        {
            IClientService lastItem = ClientServiceManager.LastItem;
            // With no last item, the message and variables are left as they are.
            if (lastItem == null)
                return;
            Commission requiredCommission = lastItem.GetRequiredCommission(10M);
            // The stored rate is scaled by 100 for display: 0.015 becomes 1.50 after N2 formatting
            // in the current culture.
            decimal commissionRate = requiredCommission == null ? decimal.Zero : requiredCommission.CommissionRate.GetValueOrDefault(decimal.Zero) * 100M;
            string messageFormat = this.LanguageContext.Translate(1311);
            // Translation 1311 receives {0} PayMin, {1} the rate, {2} PayMax, and {3} the rate
            // again.
            this.Message.Text = string.Format(messageFormat, new object[4]
            {
                lastItem.Service.Service.PayMin,
                commissionRate.ToString("N2"),
                lastItem.Service.Service.PayMax,
                commissionRate.ToString("N2")
            });
            // If a "lottery_number" variable exists, its type is switched to String; if it is
            // absent, nothing changes.
            Variable variable = this.Variables.Variables.FirstOrDefault(x => x.Name == "lottery_number");
            if (variable == null)
                return;
            variable.VarType = VariableType.String;
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The validation is cleared before the entry page loads, so the entry page starts
            // without the last result.
            ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadEntryPage();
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
