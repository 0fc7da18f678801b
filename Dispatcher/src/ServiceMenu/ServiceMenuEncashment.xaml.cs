/*
 * Runs the kiosk's cassette-collection screen. On load it fills in the software version, terminal
 * number and address. It then asks the database whether the open cassette can be collected, can
 * only have its receipt reprinted, or neither, and sets the button text and enabled state to
 * match. A click either goes straight to DoEncashment or, when settings demand a time sync that
 * has not yet succeeded, starts a BackgroundWorker that waits for the server sync and calls
 * DoEncashment when it completes. The flag timeIsSynchronized is shared between the sync callback
 * and the worker's polling loop.
 */
#region

using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Printing;
using System.Threading;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.ServiceMenu;
using Interfaces.DB;
using PostSharp;
using PostSharpAttributes.Attributes;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.UpdatesService;
using Garvifen.Terminal.Modules;

#endregion

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    ///     Interaction logic for ServiceMenuEncashment.xaml
    /// </summary>
    public partial class ServiceMenuEncashment : ServiceMenuPage
    {
        /// <summary>
        /// Captured once when the page is constructed, so every later query and the collection
        /// itself refer to this cassette even if the open cassette changes while the page is shown.
        /// </summary>
        readonly long currentCassetteId = DBContext.PaymentContext.LastOpenCassetteId;
        /// <summary>
        /// Set only by UpdateTimeCallback and never reset here, so after one successful sync the
        /// later clicks on this page instance skip the sync.
        /// </summary>
        bool timeIsSynchronized;
        /// <summary>
        /// Recreated on each click that needs a sync; CheckUpdateTimeStatus reports progress
        /// through this field, so it must be assigned before RunWorkerAsync starts the work.
        /// </summary>
        BackgroundWorker timeSynchronizerThread;

        #region ctor

        public ServiceMenuEncashment()
        {
            InitializeComponent();
        }

        #endregion

        #region overrides

        protected override void OnPageLoaded()
        {
            // A network-deployed install reports its deployment version; any other install falls
            // back to the entry assembly's version.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
                SoftwareVersion.Text = ad.CurrentVersion.ToString();
            }
            else
            {
                SoftwareVersion.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            int terminalIdValue = Certificates.TerminalID;

            // A non-positive ID leaves the text empty and only turns the field red, so an
            // unregistered terminal is visible at a glance.
            if (terminalIdValue > 0)
            {
                TerminalID.Text = terminalIdValue.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                TerminalID.Foreground = System.Windows.Media.Brushes.IndianRed;
            }

            // A failed address lookup is only logged, so the rest of the page still loads; an
            // empty address leaves the field blank.
            try
            {
                var terminalAddress = DBContext.KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.CheckKioskAddress);

                if (!string.IsNullOrEmpty(terminalAddress))
                {
                    TerminalAddress.Text = terminalAddress;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            // Must run after currentCassetteId is set, which the field initializer guarantees,
            // because it enables or disables both action buttons.
            UpdateEncashmentType();

            EMailBox.Text = ServiceMenuContext.Instance.UserEmail;

            Logger.Info("Loaded page => ServiceMenuEncashment");
        }

        protected override void OnPageUnloaded()
        {
            // вернем состояние кассету после проведения/отмены ПИ
            try
            {
                // Runs when leaving the page whether or not a collection or reprint happened; a
                // failure is logged so that base.OnPageUnloaded still runs.
                ModuleContext.PaymentsReceiver.TryInstallNewCassette();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            base.OnPageUnloaded();
        }

        #endregion

        #region non-public methods

        void UpdateEncashmentType()
        {
            // A recorded removal time means the cassette was already collected, so only a receipt
            // reprint is offered.
            bool isEncashmentEntry = DBContext.PaymentContext.GetCassetteRemovedTime(currentCassetteId).HasValue; // checking printer state is not needed
            bool hasCassetteBills = DBContext.PaymentContext.GetCassetteBillsInfo(currentCassetteId).Any();
            // Reprint mode wins when both are true, because the ternaries below test
            // isEncashmentEntry first. For example, removed time set and bills present gives
            // "reprint"; no removed time and no bills disables both buttons.
            bool canPerefromEncashmentOrPrint = isEncashmentEntry | hasCassetteBills;

            // log info why encashment allowed or disallowed
            Logger.InfoFormat("Инкассация {0} может быть произведена. Причина: {1}", canPerefromEncashmentOrPrint ? string.Empty : "не",
                              isEncashmentEntry ? "повторная печать чека инкассации" : hasCassetteBills ? "непосредственная инкассация" : "отсутствие купюр в стекере");


            if (canPerefromEncashmentOrPrint)
            {
                EncashmentType.Text = "Поточний режим: " + (isEncashmentEntry ? "повторний друк чеку" : "проведення інкасації");
                EncashmentButton.Content = isEncashmentEntry ? "Роздрукувати копію чеку" : "Провести інкасацію";
            }
            else
            {
                EncashmentType.Foreground = System.Windows.Media.Brushes.OrangeRed;
                EncashmentType.Text = "Інкасація не може бути проведена. Купюри в стекері відсутні";
            }

            EncashmentButton.IsEnabled = canPerefromEncashmentOrPrint;
            EmailSendButton.IsEnabled = canPerefromEncashmentOrPrint;
        }

        /// <summary>
        ///     Выполняет инкассацию
        /// </summary>
        void ButtonEncashClick(object sender, RoutedEventArgs e)
        {
            // When a sync is required, the click returns right after starting the worker, and
            // DoEncashment then runs from TimeSynchronizerThreadOnRunWorkerCompleted instead of
            // here.
            if (ModuleContext.Settings.SyncTimeOnEncashment)
            {
                if (!timeIsSynchronized)
                {
                    Logger.InfoFormat("Необходима синхронизация времени перед проведением инкасации...");

                    timeSynchronizerThread = new BackgroundWorker
                        {
                            WorkerReportsProgress = true,
                            WorkerSupportsCancellation = true
                        };

                    timeSynchronizerThread.DoWork += TimeSynchronizerThreadOnDoWork;

                    timeSynchronizerThread.ProgressChanged += TimeSynchronizerThreadOnProgressChanged;

                    timeSynchronizerThread.RunWorkerCompleted += TimeSynchronizerThreadOnRunWorkerCompleted;

                    // The worker runs on a pool thread, but because it is started from the UI
                    // thread, ProgressChanged and RunWorkerCompleted are raised back on the UI
                    // thread and may touch controls.
                    timeSynchronizerThread.RunWorkerAsync();

                    UIDispatcher.ShowMessage("UnavaibleMessage", "Подождите, выполняется синхронизация времени с сервером...", 10);
                    return;
                }
                else
                {
                    DoEncashment();
                }
            }
            else
            {
                DoEncashment();
            }
        }

        void TimeSynchronizerThreadOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            CheckUpdateTimeStatus();

            // Set only if CheckUpdateTimeStatus returns; a timeout exception leaves Result unset
            // and surfaces as Error in the completion handler.
            doWorkEventArgs.Result = "Синхронизация времени перед проведением инкассации выполнена";
        }

        void TimeSynchronizerThreadOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Cancellation closes the wait dialog and skips the collection entirely.
            if (runWorkerCompletedEventArgs.Cancelled)
            {
                UIDispatcher.CloseDialogWindow();
                return;
            }

            // A failed or timed-out sync is reported and logged, but the collection still
            // proceeds, since DoEncashment is called after both branches.
            if (runWorkerCompletedEventArgs.Error != null)
            {
                UIDispatcher.ShowMessage("UnavaibleMessage", "Синхронизация с сервером не выполнена", 5);
                Logger.ErrorFormat(runWorkerCompletedEventArgs.Error.Message);
            }
            else
            {
                UIDispatcher.ShowMessage("UnavaibleMessage", "Синхронизация выполнена, проведение инкассации", 5);
                Logger.InfoFormat(runWorkerCompletedEventArgs.Result.ToString());
            }

            DoEncashment();
        }

        void TimeSynchronizerThreadOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            // ProgressPercentage carries the remaining seconds from CheckUpdateTimeStatus (10 down
            // to 0), not a percentage.
            UIDispatcher.ShowMessage("UnavaibleMessage", "Подождите, выполняется синхронизация времени с сервером " + progressChangedEventArgs.ProgressPercentage, 10);
        }

        // need to sync time with server every encashment
        void CheckUpdateTimeStatus()
        {
            RunWorkerCompletedEventHandler callback = UpdateTimeCallback;

            // Starts the server sync and returns; completion arrives later through
            // UpdateTimeCallback, which flips timeIsSynchronized.
            ModuleContext.RemoteController.SyncUpdateTime(callback);

            int waitTime = 10;

            // Polls once a second. Trace: reports 10, sleeps, decrements to 9, and so on until it
            // reports 0, sleeps, sees 0 and throws. That gives eleven reports and about eleven
            // seconds before the timeout, unless the flag is set first.
            while (!timeIsSynchronized)
            {
                timeSynchronizerThread.ReportProgress(waitTime);

                Thread.Sleep(1000);

                if (waitTime <= 0)
                    throw new TimeoutException("Синхронизация времени неуспешна");

                waitTime--;
            }
        }

        [LogAspect]
        void UpdateTimeCallback(object sender, System.ComponentModel.RunWorkerCompletedEventArgs eventArgs)
        {
            // Marks the sync done on any completion without looking at eventArgs, which ends the
            // polling loop at its next check.
            timeIsSynchronized = true;
        }

        void DoEncashment()
        {
            EncashmentStatus.Text = string.Empty;

            // Bill count and removal time are read again rather than reused from
            // UpdateEncashmentType, because the state may have changed since the page loaded or
            // while the sync ran.
            int cassetteBillsCount = DBContext.PaymentContext.GetCassetteBillsInfo(currentCassetteId).Count;

            bool isEncashmentEntry = DBContext.PaymentContext.GetCassetteRemovedTime(currentCassetteId).HasValue; // checking printer state is not needed

            // A real collection needs a known cassette, at least one bill and no removal recorded
            // yet; every other case falls through to printing the receipt for currentCassetteId.
            if (currentCassetteId != 0 && cassetteBillsCount > 0 && !isEncashmentEntry)
            {
                // пробуем выполнить инкассацию (даже если некоторые операции по инкассации не выполнены, а кассета проинкасирована - печатается чек снятия)
                bool encashPerformStatus = ModuleContext.EncashmentManager.PerformEncash(ServiceMenuContext.Instance.UserID,
                                                                                         ServiceMenuContext.Instance.UserName,
                                                                                         ServiceMenuContext.Instance.UserLogin,
                                                                                         DBContext.KioskData.CanBeEncashedWithoutCassette);

                if (encashPerformStatus)
                {
                    EncashmentStatus.Text = "Інкасація успішно виконана";
                    EncashmentStatus.Foreground = System.Windows.Media.Brushes.Green;

                    // The automatic mail is sent only after a successful collection, when the
                    // checkbox is ticked and an address is entered.
                    if (EmailAutoSend.IsChecked == true && !string.IsNullOrEmpty(EMailBox.Text))
                    {
                        SendEncashmentMail();
                    }
                }
                else
                {
                    EncashmentStatus.Text = "Інкасація неуспішна (див. логи для детальної інформації)";
                    EncashmentStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                }

                // Refreshes the mode text and buttons so they reflect the cassette's state after
                // the collection attempt; the print branch below does not refresh.
                UpdateEncashmentType();
            }
            else
            {
                // если кассета снята из сейфа
                if (ModuleContext.EncashmentManager.PrintEncashCheck(ServiceMenuContext.Instance.UserID,
                                                                     ServiceMenuContext.Instance.UserName,
                                                                     ServiceMenuContext.Instance.UserLogin,
                                                                     currentCassetteId))
                {
                    EncashmentStatus.Text = "Чек роздрукований";
                    EncashmentStatus.Foreground = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    EncashmentStatus.Text = "Чек не роздрукований (див. логи для детальної інформації)";
                    EncashmentStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                }
            }
        }

        /// <summary>
        ///     Выход из сервисного меню
        /// </summary>
        void ButtonExitClick(object sender, RoutedEventArgs e)
        {
            // Uses the base page's timeout handling, which clears the service-menu session and
            // returns to the start page.
            TimerTimeout();
        }

        /// <summary>
        ///     Возврат к предыдущему экрану
        /// </summary>
        void GoBackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ScreenContent = new ServiceMenuBase();
        }

        void SendEncashmentCheck(object sender, RoutedEventArgs e)
        {
            // Only null or empty text is rejected; anything else, including whitespace, goes on to
            // the send attempt.
            if (string.IsNullOrEmpty(EMailBox.Text))
            {
                EmailSendStatus.Text = "Вкажiть пошту, куди вiдправити";
                EmailSendStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
            }
            else
            {
                SendEncashmentMail();
            }
        }

        void SendEncashmentMail()
        {
            try
            {
                // The mail always uses the most recently removed cassette, not currentCassetteId,
                // so it carries the receipt of the last completed collection.
                Cassette lastRemovedCassette = DBContext.PaymentContext.LastRemovedCassette;

                if (lastRemovedCassette == null || lastRemovedCassette.CassetteID == 0)
                {
                    // Thrown and caught within this method, so a missing cassette appears only as
                    // red status text and a log entry.
                    throw new ArgumentException("В БД не найдена кассета. Печать инкассационного чека не может быть произведена");
                }

                SendCheckToEmail(EMailBox.Text, lastRemovedCassette.CassetteID, Certificates.TerminalID);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                EmailSendStatus.Text = ex.Message;
                EmailSendStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
            }
        }

        
        [LogAspect]
        void SendCheckToEmail(string address, long cassetteId, int terminalId)
        {
            try
            {
                UpdateEmailSendStatus("Відправка чеку інкасації...", true);
                using (IUpdatesService client = ModuleContext.ConnectionManager.UpdatesService)
                {
                    // SMTP settings are fetched from the server on every send; the service client
                    // is disposed when the using block ends.
                    SmtpSettings settings = client.GetSmtpClient();

                    var smtpClient = new SmtpClient
                    {
                        Host = settings.Host,
                        Port = settings.Port,
                        EnableSsl = settings.Ssl,
                        Credentials = new NetworkCredential(settings.Username, settings.Password),
                    };

                    // The SMTP username doubles as the sender address.
                    using (var message = new MailMessage(settings.Username, address))
                    {
                        message.Subject = String.Format("Чек инкассации {0} по терминалу {1}", cassetteId, terminalId);
                        message.IsBodyHtml = true;
                        // The HTML body is the receipt text built by EncashmentManager for this
                        // cassette and the logged-in collector.
                        message.Body = ModuleContext.EncashmentManager.GetEncashCheckForEmail(cassetteId,
                                                                                              ServiceMenuContext.Instance.UserID,
                                                                                              ServiceMenuContext.Instance.UserName,
                                                                                              ServiceMenuContext.Instance.UserLogin);
                        // Sent synchronously on the UI thread; any failure, including the settings
                        // fetch, lands in the catch below and is shown in red.
                        smtpClient.Send(message);
                    }
                    UpdateEmailSendStatus("Чек інкасації успішно відправлений", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                UpdateEmailSendStatus(ex.Message, false);
            }
        }

        
        [LogAspect]
        void UpdateEmailSendStatus(string message, bool isOk)
        {
            EmailSendStatus.Text = message;
            // Success text is green and failure text orange-red, matching the colours used
            // elsewhere on the page.
            EmailSendStatus.Foreground = isOk ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.OrangeRed;
        }
        #endregion
    }
}
