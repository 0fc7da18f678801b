/*
 * Shows a meter's previous reading and takes the current one. Both are written into UserVariables
 * as they change. The previous value is read once in the constructor. Back drops the last
 * service's validation and returns to the entry page. Next and the dialog handlers move on to the
 * summary or payment-receive page.
 */
using Dispatcher.Helpers;
using System.Windows;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for FamilnyjCountersValidationInfo.xaml
    /// </summary>
    public partial class FamilnyiCountersInfo : Controls.Page
    {
        private decimal previousValue;
        private decimal currentValue;

        public FamilnyiCountersInfo()
        {
            InitializeComponent();
            // FillData runs after InitializeComponent, so the bound controls exist when Previous
            // raises its change notification.
            FillData();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            Context.ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadEntryPage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        private void FillData()
        {
            // The family-specific key wins; the generic old_counter_value key is read only when
            // the first lookup returns null. The string is then converted with SafeDecimal.
            Previous = (Variables.ValueFor<string>("familnyj_old_counter_value") ?? Variables.ValueFor<string>("old_counter_value")).SafeDecimal();
        }

        public decimal Previous
        {
            get { return previousValue; }
            set
            {
                previousValue = value;
                // Setting the property also stores the value in UserVariables, so the value on
                // screen and the stored value always change together.
                UserVariables["old_counter_value"] = value;
                NotifyPropertyChanged("Previous");
            }
        }

        public decimal Current
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                // Current has no initial load; it reaches UserVariables only when something
                // assigns it.
                UserVariables["new_counter_value"] = value;
                NotifyPropertyChanged("Current");
            }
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
