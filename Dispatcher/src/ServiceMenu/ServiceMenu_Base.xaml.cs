/*
 * Drives the kiosk service menu. When the page loads, it takes the shared bill acceptor from
 * ModuleContext, shows its current state through two bound text properties, subscribes to sixteen
 * device events, and fills in the software version, terminal id and address. Each device event
 * handler rewrites the state text and switches the test and reinitialize buttons on or off, so
 * those buttons always reflect the last event received. Button clicks then act on the device by
 * enabling, disabling, returning a bill, reopening or searching, or they disable it and replace
 * the screen content. Unloading disables the device and detaches exactly the handlers attached on
 * load.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using log4net;
using System;
using System.Linq;
using System.Windows;

namespace Dispatcher.ServiceMenu
{
    public partial class ServiceMenuBase : ServiceMenuPage
    {
        /// <summary>
        /// Set only in PageLoaded from ModuleContext.CashValidator. Every handler and click below
        /// uses this stored reference rather than reading the context again.
        /// </summary>
        private Interfaces.CashValidator.ICashValidator validator;

        /// <summary>
        /// Backing field for ValidatorModelText.
        /// </summary>
        private string _validatorModel;

        /// <summary>
        /// Backing field for ValidatorStateText. It stays null until a device event handler or the
        /// load replay assigns it.
        /// </summary>
        private string _validatorState;
        /// <summary>
        /// Bound by ElementName to LabelValidatorModel in the page XAML. The setter raises
        /// NotifyPropertyChanged, so assigning a new string refreshes the label.
        /// </summary>
        public string ValidatorModelText
        {
            get { return _validatorModel; }
            set { _validatorModel = value; NotifyPropertyChanged("ValidatorModelText"); }
        }

        /// <summary>
        /// Bound to LabelValidatorState. Every validator event handler writes here, so the label
        /// always shows the text of the most recent event.
        /// </summary>
        public string ValidatorStateText
        {
            get { return _validatorState; }
            set { _validatorState = value; NotifyPropertyChanged("ValidatorStateText"); }
        }

        public ServiceMenuBase()
        {
            InitializeComponent();
        }
        #region EventHandlers

        void PageLoaded(object sender, RoutedEventArgs e)
        {
            // When no open device exists, the else branch marks both labels red and shows the
            // "unknown" model text. The buttons keep their default state in that case.
            validator = ModuleContext.CashValidator;

            // если купюроприемник инициализирован
            if (validator != null && validator.IsOpen)
            {
                // Only the Disabled and CassetteRemoved states are replayed here, by calling their
                // handlers directly with this page as sender. Any other current state leaves the
                // state text empty until the device raises its next event.
                switch (validator.CurrentState)
                {
                    case Interfaces.CashValidator.Enums.ValidatorState.Disabled:
                        {
                            ValidatorOnDisabled(this, System.EventArgs.Empty);
                            break;
                        }
                    case Interfaces.CashValidator.Enums.ValidatorState.CassetteRemoved:
                        {
                            ValidatorOnCassetteRemoved(this, System.EventArgs.Empty);
                            break;
                        }
                }

                // These handlers are attached only when the device is open. ServicePageUnloaded
                // removes the same sixteen under the same condition, so the two lists must be
                // changed together.
                validator.AcceptingBill += ValidatorOnAcceptingBill;
                validator.BillJammed += ValidatorOnBillJammed;
                validator.BillReturned += ValidatorOnBillReturned;
                validator.Busy += ValidatorOnBusy;
                validator.CassetteFull += ValidatorOnCassetteFull;
                validator.CassetteRemoved += ValidatorOnCassetteRemoved;
                validator.Cheated += ValidatorOnCheated;
                validator.Disabled += ValidatorOnDisabled;
                validator.EscrowBill += ValidatorOnEscrowBill;
                validator.Failure += ValidatorOnFailure;
                validator.HoldingBill += ValidatorOnHoldingBill;
                validator.Idling += ValidatorOnIdling;
                validator.Initializing += ValidatorOnInitializing;
                validator.Pause += ValidatorOnPause;
                validator.RejectingBill += ValidatorOnRejectingBill;
                validator.ReturningBill += ValidatorOnReturningBill;

                // Combines part number and port. For example, part "X" on port "COM3" is shown as
                // "X (COM3)".
                ValidatorModelText = String.Format("{0} ({1})", validator.PartNumber, validator.PortName);
            }
            else
            {
                LabelValidatorModel.Foreground = System.Windows.Media.Brushes.IndianRed;
                LabelValidatorState.Foreground = System.Windows.Media.Brushes.IndianRed;

                ValidatorModelText = "Невідомо";
            }

            // Stores whether exactly one screen is attached. Both zero screens and two or more
            // screens give false.
            ModuleContext.SettingsManager.Settings.UISettings.OnlyOneMonitor = Utilities.Screen.ScreensCount == 1;

            // A ClickOnce network-deployed build shows its deployment version; any other launch
            // shows the entry assembly's version.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                SoftwareVersion.Text = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                SoftwareVersion.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            var terminalID = Garvifen.Terminal.Modules.Certificates.GetTerminalID(cert);
            // Only a positive id is displayed, formatted with the invariant culture so it has no
            // group separators. For zero or a negative id the text stays empty and the label turns
            // red.
            if (terminalID > 0)
            {
                TerminalID.Text = terminalID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                TerminalID.Foreground = System.Windows.Media.Brushes.IndianRed;
            }

            // A failed address lookup is logged and ignored so the rest of the page still loads. A
            // null or empty address leaves the text block unchanged.
            try
            {
                var address = DBContext.KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.CheckKioskAddress);
                if (!String.IsNullOrEmpty(address))
                {
                    TerminalAddress.Text = address;
                }
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message);
            }

            // Encashment is offered only when GetEnableButtonEncash finds bills in the last open
            // cassette.
            ButtonEncash.IsEnabled = GetEnableButtonEncash();
            // Settings are open to system users, or to any user while the terminal has no
            // certificate.
            TerminalSettings.IsEnabled = ServiceMenuContext.Instance.IsSystemUser || Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate() == null;

            BaseContentControl.Logger.Info("Loaded page => ServiceMenuBase");
        }

        /// <summary>
        /// Disables the device first and then detaches the handlers. An exception while detaching
        /// is logged with its stack trace and not rethrown.
        /// </summary>
        private void ServicePageUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DisableValidator();

                // отписываемся от событий
                if (validator != null && validator.IsOpen)
                {
                    validator.AcceptingBill -= ValidatorOnAcceptingBill;
                    validator.BillJammed -= ValidatorOnBillJammed;
                    validator.BillReturned -= ValidatorOnBillReturned;
                    validator.Busy -= ValidatorOnBusy;
                    validator.CassetteFull -= ValidatorOnCassetteFull;
                    validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                    validator.Cheated -= ValidatorOnCheated;
                    validator.Disabled -= ValidatorOnDisabled;
                    validator.EscrowBill -= ValidatorOnEscrowBill;
                    validator.Failure -= ValidatorOnFailure;
                    validator.HoldingBill -= ValidatorOnHoldingBill;
                    validator.Idling -= ValidatorOnIdling;
                    validator.Initializing -= ValidatorOnInitializing;
                    validator.Pause -= ValidatorOnPause;
                    validator.RejectingBill -= ValidatorOnRejectingBill;
                    validator.ReturningBill -= ValidatorOnReturningBill;
                }
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message, ex);
            }
        }

        #endregion EventHanlders

        #region Events Validator

        /// <summary>
        /// Shared by the unload handler and the navigation clicks. It does nothing when there is no
        /// open device, and a failing Disable is only logged, so the caller always goes on to
        /// switch screens.
        /// </summary>
        private void DisableValidator()
        {
            if (validator != null && validator.IsOpen)
            {
                try
                {
                    validator.Disable();
                }
                catch (Exception ex)
                {
                    BaseContentControl.Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Both device buttons stay locked while the device starts. The encash button is
        /// re-evaluated here, as it is in the cassette-removed handler.
        /// </summary>
        private void ValidatorOnInitializing(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnInitializing, sender, e)) return;

            ValidatorStateText = "Ініціалізація пристрою";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;

            ButtonEncash.IsEnabled = GetEnableButtonEncash();
        }

        /// <summary>
        /// In the Idling state the test button becomes the stop action, because
        /// ButtonTestBillValidatorClick calls Disable when the device is idling.
        /// </summary>
        private void ValidatorOnIdling(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnIdling, sender, e)) return;

            ValidatorStateText = "Очікування купюри";

            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;

            ButtonTestBillValidator.Content = "Завершити";
        }

        /// <summary>
        /// Locks both buttons while a bill is being checked; EscrowBill or RejectingBill releases
        /// them.
        /// </summary>
        private void ValidatorOnAcceptingBill(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnAcceptingBill, sender, e)) return;

            ValidatorStateText = "Купюра прийнята та перевіряється";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        /// <summary>
        /// A checked bill is held in escrow. The test button becomes the return action, which the
        /// click handler maps to ReturnBill in the Escrow state, while reinitialize stays
        /// locked.
        /// </summary>
        private void ValidatorOnEscrowBill(object sender, Interfaces.CashValidator.Events.EscrowBillEventArgs e)
        {
            if (Redispatched(ValidatorOnEscrowBill, sender, e)) return;

            ValidatorStateText = String.Format("Купюра номіналом {0} пройшла перевірку", e.Denomination);

            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = false;

            ButtonTestBillValidator.Content = "Повернути";
        }

        private void ValidatorOnReturningBill(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnReturningBill, sender, e)) return;

            ValidatorStateText = "Купюра буде повернена";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        private void ValidatorOnRejectingBill(object sender, Interfaces.CashValidator.Events.RejectingBillEventArgs e)
        {
            if (Redispatched(ValidatorOnRejectingBill, sender, e)) return;

            // Shows the reject code as at least two hex digits followed by the device's text for
            // it; for example, code 28 is shown as 0x1C. Convert.ToByte throws for a value outside
            // 0–255.
            ValidatorStateText = String.Format("Купюра повертається. Код помилки: 0x{0:X2} ({1})", Convert.ToByte(e.ValidatorRejectCode), validator.GetRejectCodeDescr(e.ValidatorRejectCode));

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        /// <summary>
        /// After a returned bill, both buttons become usable again so another test or a
        /// reinitialize can start.
        /// </summary>
        private void ValidatorOnBillReturned(object sender, Interfaces.CashValidator.Events.BillReturnedEventArgs e)
        {
            if (Redispatched(ValidatorOnBillReturned, sender, e)) return;

            ValidatorStateText = String.Format("Купюра номіналом {0} повернена", e.Denomination);

            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        private void ValidatorOnHoldingBill(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnHoldingBill, sender, e)) return;

            ValidatorStateText = "Купюра затримана на 10 секунд";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        private void ValidatorOnCheated(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnCheated, sender, e)) return;

            ValidatorStateText = "Спроба шахрайства";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        /// <summary>
        /// The Disabled state restores the test caption. A click in this state calls Enable(true),
        /// which moves the device on toward Idling.
        /// </summary>
        private void ValidatorOnDisabled(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnDisabled, sender, e)) return;

            ValidatorStateText = "Пристрій заблоковано";

            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;

            ButtonTestBillValidator.Content = "Тест";
        }

        /// <summary>
        /// Pause, failure, busy and jam all keep reinitialize available but block testing, leaving
        /// a reopen as the way out.
        /// </summary>
        private void ValidatorOnPause(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnPause, sender, e)) return;

            ValidatorStateText = "Пауза в работі";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        /// <summary>
        /// Formats the failure code the same way as the reject code: two hex digits plus the
        /// device's description.
        /// </summary>
        private void ValidatorOnFailure(object sender, Interfaces.CashValidator.Events.FailureEventArgs e)
        {
            if (Redispatched(ValidatorOnFailure, sender, e)) return;

            ValidatorStateText = String.Format("Помилка пристрою. Код помилки: 0x{0:X2} ({1})", Convert.ToByte(e.ValidatorFailureCode), validator.GetFailureCodeDescr(e.ValidatorFailureCode));

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        /// <summary>
        /// Removing the cassette changes whether encashment applies, so the encash button is
        /// recomputed.
        /// </summary>
        private void ValidatorOnCassetteRemoved(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnCassetteRemoved, sender, e)) return;

            ValidatorStateText = "Стекер знятий";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;

            ButtonEncash.IsEnabled = GetEnableButtonEncash();
        }

        private void ValidatorOnCassetteFull(object sender, System.EventArgs e)
        {
            if (Redispatched(ValidatorOnCassetteFull, sender, e)) return;

            ValidatorStateText = "Стекер заповнений";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        private void ValidatorOnBusy(object sender, Interfaces.CashValidator.Events.BusyEventArgs e)
        {
            if (Redispatched(ValidatorOnBusy, sender, e)) return;

            ValidatorStateText = String.Format("Пристрій заблоковано на {0} секунд", e.MilliSec);

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        /// <summary>
        /// The two flags are checked one after the other. When both are set, the cassette message
        /// overwrites the validator message; when neither is set, the previous state text stays.
        /// </summary>
        private void ValidatorOnBillJammed(object sender, Interfaces.CashValidator.Events.BillJammedEventArgs e)
        {
            if (Redispatched(ValidatorOnBillJammed, sender, e)) return;

            if (e.InValidator)
                ValidatorStateText = "Купюра зажувана в механізмі купюроприймача";
            if (e.InCassette)
                ValidatorStateText = "Купюра зажувана в стекері";

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }
        #endregion Events Validator

        #region ButtonClick

        /// <summary>
        /// The action follows the state the device reports when clicked, not the button caption.
        /// Disabled enables the device, Escrow returns the bill, Idling disables it, and any
        /// other state does nothing. Each failure is logged and swallowed, and the device event
        /// that follows updates the caption.
        /// </summary>
        private void ButtonTestBillValidatorClick(object sender, RoutedEventArgs e)
        {
            if ((validator != null) && validator.IsOpen)
            {
                switch (validator.CurrentState)
                {
                    case Interfaces.CashValidator.Enums.ValidatorState.Disabled:
                        {
                            try
                            {
                                validator.Enable(true);
                            }
                            catch (Exception ex)
                            {
                                BaseContentControl.Logger.Error(ex.Message);
                            }
                            break;
                        }
                    case Interfaces.CashValidator.Enums.ValidatorState.Escrow:
                        {
                            try
                            {
                                validator.ReturnBill();
                            }
                            catch (Exception ex)
                            {
                                BaseContentControl.Logger.Error(ex.Message);
                            }
                            break;
                        }
                    case Interfaces.CashValidator.Enums.ValidatorState.Idling:
                        {
                            try
                            {
                                validator.Disable();
                            }
                            catch (Exception ex)
                            {
                                BaseContentControl.Logger.Error(ex.Message);
                            }
                            break;
                        }
                }
            }
        }

        private void ButtonFindBillValidatorClick(object sender, RoutedEventArgs e)
        {
            // A missing or offline device starts a search for any model right away. Otherwise the
            // open device is closed first and the same search runs afterwards.
            if ((validator == null) || (validator.CurrentState == Interfaces.CashValidator.Enums.ValidatorState.OffLine))
            {
                BaseContentControl.Logger.Info("Купюпроприемник не найден, начинаем поиск...");
                ModuleContext.PaymentsReceiver.InitializeValidator(Interfaces.CashValidator.Enums.Validators.Auto, "-1");
            }
            else
            {
                BaseContentControl.Logger.Info("Купюпроприемник уже используется, тушим его...");

                try
                {
                    validator.Close();
                    // Blocks the UI thread for one second between closing and starting the new
                    // search. A Close error is logged at info level and does not stop the search.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    BaseContentControl.Logger.Info("Что-то пошло не так...", ex);
                }

                ModuleContext.PaymentsReceiver.InitializeValidator(Interfaces.CashValidator.Enums.Validators.Auto, "-1");
            }
        }

        /// <summary>
        /// Disables the device before leaving, like the certificate and settings clicks.
        /// </summary>
        private void ButtonServiceClick(object sender, RoutedEventArgs e)
        {
            DisableValidator();
            UIDispatcher.ScreenContent = new ServiceMenuService();
        }

        private void ButtonCertificateClick(object sender, RoutedEventArgs e)
        {
            DisableValidator();
            UIDispatcher.ScreenContent = new ServiceMenuCertificate();
        }

        /// <summary>
        /// A nonzero LastOpenCassetteId means a cassette is recorded as open, so a full encashment
        /// runs under the current service user's id, name and login. Zero means there is none, and
        /// only the encashment check is printed.
        /// </summary>
        protected override void DialogAccept(object sender)
        {
            if (DBContext.PaymentContext.LastOpenCassetteId != 0)
            {
                ModuleContext.EncashmentManager.PerformEncash
                (
                    ServiceMenuContext.Instance.UserID,
                    ServiceMenuContext.Instance.UserName,
                    ServiceMenuContext.Instance.UserLogin,
                    DBContext.KioskData.CanBeEncashedWithoutCassette,
                    true
                );
            }
            else
            {
                ModuleContext.EncashmentManager.PrintEncashCheck
                (
                    ServiceMenuContext.Instance.UserID,
                    ServiceMenuContext.Instance.UserName,
                    ServiceMenuContext.Instance.UserLogin
                );
            }
        }

        /// <summary>
        /// Opens the encashment screen. The button is enabled only when GetEnableButtonEncash
        /// returned true on load or on the last cassette or initializing event.
        /// </summary>
        private void ButtonEncashClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ScreenContent = new ServiceMenuEncashment();
        }

        /// <summary>
        /// Delegates leaving the menu to TimerTimeout.
        /// </summary>
        private void ButtonExitClick(object sender, RoutedEventArgs e)
        {
            TimerTimeout();
        }

        /// <summary>
        /// Returns true only for a system user with an open device whose last open cassette has at
        /// least one bill record. For example, a cassette with three bills gives true and an empty
        /// cassette gives false. When it checks, it logs the outcome and the reason.
        /// </summary>
        private bool GetEnableButtonEncash()
        {
            bool result = false;

            if (ServiceMenuContext.Instance.IsSystemUser && this.validator != null && this.validator.IsOpen)
            {
                var cassetteID = DBContext.PaymentContext.LastOpenCassetteId;
                // The chained assignment stores the same value in encash and result, so the log
                // message and the return value always agree.
                var encash = result = DBContext.PaymentContext.GetCassetteBillsInfo(cassetteID).Any();

                string resultMessage = encash ? "непосредственная инкассация" : "отсутствие купюр в стекере";
                BaseContentControl.Logger.InfoFormat("Инкассация {0}может быть произведена. Причина: {1}", result ? String.Empty : "не ", resultMessage);
            }
            return result;
        }

        /// <summary>
        /// Disables the device before opening the configuration editor.
        /// </summary>
        private void TerminalSettingsClick(object sender, RoutedEventArgs e)
        {
            DisableValidator();
            UIDispatcher.ScreenContent = new ServiceMenuEditConfig();
        }

        /// <summary>
        /// Reopens the existing device by closing and opening it. Errors are logged and swallowed,
        /// and any device events raised by the reopen then update the panel.
        /// </summary>
        private void ValidatorReinitialize(object sender, RoutedEventArgs e)
        {
            try
            {
                validator.Close();
                validator.Open();
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message);
            }
        }
        #endregion ButtonClick
    }
}
