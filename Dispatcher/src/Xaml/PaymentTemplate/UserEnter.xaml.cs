/*
 * Parameter screen for a payment template. It adds one display requisite per template parameter
 * from PaymentTemplateVM and shows or hides the amount field according to a service setting. It
 * also keeps the commission processor in step with whether money was entered. When a text box of
 * Input type starts input, the page saves the box name and starts a "GetAutoCompleteValues"
 * validation. Its completion opens an autocomplete keyboard for that box. Clearing the sum drops
 * the entered money and chooses the commission processor again.
 */
using System;
using Newtonsoft.Json;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Templates;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.PaymentTemplate
{
    /// <summary>
    /// Логика взаимодействия для UserEnter.xaml
    /// </summary>
    public partial class UserEnter : PageWithAgreement
    {
        public UserEnter()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Runs before base initialization, so the current item already has a processor that
            // matches the money entered so far.
            EnsureCorrectCommissionProcessor();
            base.OnInitialized(e);

            // The model's ParameterSource is resolved on its first read, in the loop below.
            var model = VariableCachedData.ModelFor<PaymentTemplateVM>();

            DataContext = model;

            AddHandler(ClearAllButton.ClearedEvent, new System.Windows.RoutedEventHandler(SumClearedTarget));
            AddHandler(ExtTextBox.InputStartedEvent, new System.Windows.RoutedEventHandler(InputStarted));
            AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(ParameterChanged));

            foreach (var param in model.ParameterSource)
            {
                var dRequisite = new ServiceDisplayRequisite
                {
                    IsUid = true,
                    Value = param.ParamName
                };
                var uid = TerminalParameterLocalizer.GetParameterUid(param.ParamName);
                // A parameter known to the localizer is named by its uid, for example "42" for uid
                // 42. Any other parameter keeps its raw name. Value always holds the raw name.
                dRequisite.Name = uid.HasValue ? uid.ToString() : param.ParamName;
                DisplayRequisites.Add(dRequisite);
            }

            // If the service sets no RequiresAmount value, the default true keeps the amount field
            // visible.
            AmountGrid.Visibility = ServiceParametersProvider.GetValue<bool>("RequiresAmount", true)
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;

        }

        /// <summary>
        /// When user money input exists, VAT commission and a fixed price apply. With none,
        /// standard commission applies and the price is not fixed.
        /// </summary>
        private void EnsureCorrectCommissionProcessor()
        {
            if (ClientServiceManager.CurrentItem.UserMoneyInput!=null)
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new Garvifen.Common.BusinessObjects.CommissionProcessorVat();
                ClientServiceManager.CurrentItem.IsFixedPrice = true;
            }
            else
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new Garvifen.Common.BusinessObjects.CommissionProcessorStandart();
                ClientServiceManager.CurrentItem.IsFixedPrice = false;
            }
        }

        /// <summary>
        /// открываем клавиатуру с автодополнением
        /// </summary>
        private void InputStarted(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            var box = routedEventArgs.OriginalSource as ExtTextBox;
            if (box == null) return;
            switch (box.InputType)
            {
                case KeyboardType.Input:
                    // The name is saved so ValidationComplete can find the same control after the
                    // request returns.
                    UserVariables["auto_complete_param_name"] = box.Name;
                    RequisitesValidator.BeginValidate(new ValidationParam("GetAutoCompleteValues"));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// A parameter's box puts what the customer types into the requisite that the parameter's
        /// display requisite names, so the validation and the payment send it.
        /// </summary>
        private void ParameterChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var box = e.OriginalSource as ExtTextBox;
            var param = box == null ? null : box.DataContext as PaymentTemplateParams;
            if (param != null)
                UserVariables[param.ParamName] = box.Text;
        }

        /// <summary>
        /// Был очищен введенный с клавиатуры текст.
        /// </summary>
        private void SumClearedTarget(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // Both sums are cleared first, so EnsureCorrectCommissionProcessor takes the standard,
            // non-fixed branch.
            ClientServiceManager.CurrentItem.UserMoneyCash = null;
            ClientServiceManager.CurrentItem.UserMoneyInput = null;

            EnsureCorrectCommissionProcessor();
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // Null parameters and any other request type fall through to the base handling.
            switch (parameters?.RequestType)
            {
                case "GetAutoCompleteValues":
                    // The request's JSON result is read from "auto_complete_values". The keyboard
                    // is attached to the input found by the saved name in this page's visual tree.
                    var results = JsonConvert.DeserializeObject<AutoCompleteValues[]>(Variables.ValueFor<string>("auto_complete_values"));
                    // открыть клавиатуру с автодополнением
                    UIDispatcher.ShowAutoCompleteKeyboard(Controls.Helpers.VisualTreeHelper.FindByName<Interfaces.UI.Interfaces.ITextInput>(UserVariables.ValueFor<string>("auto_complete_param_name"), this), results);
                    // Returning here keeps the autocomplete result out of the base completion
                    // handling.
                    return;
            }
            base.ValidationComplete(parameters);
        }

        private void EnterAmount()
        {
            // Standard commission is set before the money keyboard opens. IsFixedPrice is left as
            // it was.
            ClientServiceManager.CurrentItem.CommissionProcessor = new Garvifen.Common.BusinessObjects.CommissionProcessorStandart();

            UIDispatcher.ShowMoneyInputKeyboard();
        }

        private void SumTextBoxMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EnterAmount();
        }
    }
}
