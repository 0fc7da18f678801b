/*
 * Defines static commands that XAML binds to for moving between kiosk pages and dialogs, starting
 * requisite validation, choosing how the amount and commission are handled, and picking a payment
 * method. Navigation commands pass straight to UIDispatcher, while the validation commands first
 * write into ModuleContext state before calling the validator. Both validation commands disable
 * themselves while a validation is running, so a second BeginValidate cannot start until the first
 * one finishes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.VelroTia;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Команды для раскладок.
    /// </summary>
    public static class WindowCommands
    {
        #region

        public static readonly ICommand CloseDialogWindow = new RelayCommand((o) => UIDispatcher.CloseDialogWindow());

        public static readonly ICommand GoToMainMenu = new RelayCommand((o) => UIDispatcher.LoadDefaultPage());

        public static readonly ICommand GoToServices = new RelayCommand((o) => UIDispatcher.LoadServicesPage());

        public static readonly ICommand ReturnFromService = new RelayCommand((o) => UIDispatcher.ReturnFromService());

        public static readonly ICommand LoadPreviousPage = new RelayCommand((o) => UIDispatcher.GoToPreviousPage());

        public static readonly ICommand LoadStartPage = new RelayCommand((o) => UIDispatcher.LoadEntryPage());

        private static readonly ILog Logger = LogManager.GetLogger("WindowCommandsLogger");

        /// <summary>
        /// The parameter is the page name passed to UIDispatcher.LoadPage; a null parameter only
        /// logs a warning and stays on the current page.
        /// </summary>
        public static readonly ICommand LoadPage = new RelayCommand((o) =>
        {
            if (o != null)
                UIDispatcher.LoadPage(o.ToString());
            else
                Logger.Warn("Не задана страница для перехода");
        });

        /// <summary>
        /// Enabled only while fewer client services are held than UISettings.MaxServicesAmount; for
        /// example, with a maximum of 5 and 5 services already added, the command disables.
        /// </summary>
        public static readonly ICommand LoadMultiplyServices = new RelayCommand(
            o =>
            {
                if (o != null)
                {
                    ServiceContext.MultipleServicesContext.ResetGroup();
                    UIDispatcher.ShowDialogWindow(o.ToString());
                }
                else
                    Logger.Warn("Не задана страница для перехода");
            },
            o => ModuleContext.ClientServiceManager.ClientServices.Count < ModuleContext.Settings.UISettings.MaxServicesAmount);

        public static readonly ICommand ReturnFromPayment = new RelayCommand((o) => UIDispatcher.LoadDefaultPage());

        public static readonly ICommand Validate = new RelayCommand((o) =>
        {
            ValidationParam validationParams = null;
            // A null or empty parameter sends null to BeginValidate; any other text is wrapped in
            // a ValidationParam as the identity to validate.
            var currentIdentity = o != null ? o.ToString() : null;

            if (string.IsNullOrEmpty(currentIdentity) == false)
                validationParams = new ValidationParam(currentIdentity);

            ModuleContext.RequisitesValidator.BeginValidate(validationParams);
        },
            (o) =>
            {
                var validator = ModuleContext.RequisitesValidator;

                // Disabled while a validation is in progress and also when no validator is
                // registered.
                return validator != null && !validator.ValidationInProgress;
            });

        public static readonly ICommand GoToCalculatorPage = new RelayCommand((o) =>
                                                                                  {
                                                                                      UIDispatcher.LoadPage("Comissions");
                                                                                  });

        public static readonly ICommand FixedPriceValidate = new RelayCommand(
            o =>
                {
                    bool requireAmount;

                    // Only text that bool.TryParse accepts, such as "true" or "False", sets the
                    // flag; a null or any other parameter leaves it false.
                    if (o == null || !bool.TryParse(o.ToString(), out requireAmount))
                        requireAmount = false;

                    var csm = ModuleContext.ClientServiceManager;

                    // An amount entered by the user means a fixed price with the standard
                    // commission processor; no amount switches to the VAT processor and a
                    // non-fixed price.
                    if (csm.CurrentItem.UserMoneyInput != null)
                    {
                        csm.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
                        csm.CurrentItem.IsFixedPrice = true;
                    }
                    else
                    {
                        csm.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                        csm.CurrentItem.IsFixedPrice = false;
                    }

                    // With no amount entered, the RequiresAmount lookup decides whether to stop
                    // with a message box instead of validating; the parsed flag is passed as the
                    // lookup's second argument.
                    if (csm.CurrentItem.UserMoneyInput == null && ModuleContext.ServiceDictionary.GetValue("RequiresAmount", requireAmount))
                    {
                        UIDispatcher.ShowTextMessageBox(1687, 30);
                    }
                    else
                    {
                        // The entered amount, or zero when none was entered, is stored as pay_sum
                        // before validation starts.
                        ModuleContext.ClientServiceContext.UserVariables["pay_sum"] = ModuleContext.ClientServiceManager.CurrentItem.UserMoneyInput ?? decimal.Zero;
                        ModuleContext.RequisitesValidator.BeginValidate(null);
                    }
                },
                o =>
                    {
                        var validator = ModuleContext.RequisitesValidator;

                        return validator != null && !validator.ValidationInProgress;
                    });

        public static readonly ICommand LoadMultiServicesPage = new RelayCommand((o) => UIDispatcher.LoadMultipleServicesPage());

        public static readonly ICommand LoadPaymentMethodPage = new RelayCommand((o) => UIDispatcher.LoadPage("MultiplyServices/ChoosePaymentMethod"));

        public static readonly ICommand LoadConcretePaymentMethodPage = new RelayCommand(
            o =>
                {
                    // The parameter must be the name of a PaymentMethod member. A null parameter
                    // throws on ToString, and an unknown name makes Enum.Parse throw
                    // ArgumentException.
                    var payMethod = (PaymentMethod)Enum.Parse(typeof(PaymentMethod), o.ToString());

                    // The method is stored in the context before the page loads, so it is already
                    // set when the receive page is shown.
                    ModuleContext.ClientServiceContext.PayMethod = payMethod;

                    UIDispatcher.LoadPaymentReceivePage();
                });

        public static ICommand LoadSummaryPage = new RelayCommand((o) => UIDispatcher.LoadSummaryOrReceivePaymentPage());

        public static ICommand LoadPopupPage = new RelayCommand((o) => UIDispatcher.ShowDialogWindow(o.ToString()));

        public static ICommand OpenSendEmailNotificationWindow = new RelayCommand(
            (o) => UIDispatcher.ShowMessageBox(new EmailEnter(o.ToNullableLong()), 240));


        #endregion
    }
}
