/*
 * Runs the cash-taking side of a payment session by connecting a bill validator and receipt
 * printers to a list of client services. The escrow handler decides whether each bill is stacked
 * or returned. The stacked handler spreads the bill's value across the services and opens or
 * updates payment rows through the payment context. A set of PR_ERROR_TYPE flags, fed by
 * validator, printer, network, remote-control and sender events, decides whether the module sits
 * in Idle or Error, and it forces an open receive to close. The expected order is Initialize, then
 * BeginReceive, then validator events, then CompleteReceive or PayAndCloseCurrentItem, with
 * Uninitialize last. Two wait handles, a static lock and a shared transaction field coordinate the
 * callback threads, the hold-bill loop, the closing code and the database writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.Statistic;
using Interfaces.UI;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Terminal.Devices.Validators.CashValidator;
using Garvifen.TerminalServer.TerminalService;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;
using PrinterErrorType = Interfaces.Printers.Enum.ErrorType;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Implements the receiver contract together with property-change notification and
    /// IInitializable. Most collaborators are resolved lazily from DependencyManager on first
    /// access and cached in the fields below, so nothing is resolved until a member needs it.
    /// </summary>
    internal class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentsReceiver");
        /// <summary>
        /// Static, so every instance shares it. The escrow and stacked handlers both lock it, which
        /// keeps the decision on one bill from running while the previous bill's amount is still
        /// being spread over the services.
        /// </summary>
        private static readonly object BillLocker = new object();
        /// <summary>
        /// Static cache for the kiosk-data service, filled on first use by KioskData and shared by
        /// all instances.
        /// </summary>
        private static IDBKioskData kioskData;

        private IServiceDictionary serviceDictionary;
        private IPaymentsSender paymentsSender;
        private bool serviceMenuActive;
        /// <summary>
        /// Volatile because validator callbacks, thread-pool work items and callers all read it. It
        /// is written only by SetState and by the reset in Uninitialize.
        /// </summary>
        private volatile PrState state;
        private bool isCassetteRemoved;
        /// <summary>
        /// Local time at which BeginReceive armed the services. CheckAndReportValidatorIssue
        /// compares it with payBeginTimeOut, and both closing and ClearAllImportantVars reset it to
        /// null.
        /// </summary>
        private DateTime? payBegin;
        /// <summary>
        /// Deadline for the hold-bill loop. A second HoldBill call made while a loop runs only
        /// moves this deadline, and the loop sets it to DateTime.MinValue when it ends.
        /// </summary>
        private DateTime billReturnTime;
        /// <summary>
        /// Pay id of the first payment opened by a stacked bill in the current receive. Later
        /// payments opened in OnBillStacked are linked to it, and closing the receive clears it.
        /// </summary>
        private long? parentPayId;
        /// <summary>
        /// Transaction handed from one payment-context call to the next. OnBillStacked passes it
        /// back into OpenPayment and AddPaymentBill, and after each commit it is set back to null.
        /// </summary>
        private SQLiteTransaction transaction;
        private bool canSearchPrinter;
        private IClientServiceManager clientServiceManager;
        private IClientServiceContext clientServiceContext;
        private IRemoteController remoteController;
        private IConnectionManager connectionManager;
        private IDBPaymentContext paymentContextManager;
        private ITerminalService terminalContextManager;
        private IDBEventManager eventManager;
        private IDBSettingsConfig _dbSettingsConfig;
        private IStatisticAccounter statisticAccounter;
        private decimal? currentDenomination;
        private IUIManager uiManager;
        private IDBBillsManager billsManager;

        /// <summary>
        /// Lock object for AutoSearchPrinters, so two searches queued by SearchPrinters run one
        /// after the other.
        /// </summary>
        private object searchPrinter = new object();
        /// <summary>
        /// Signalled means no hold-bill loop is running. HoldBillInternal resets it while holding,
        /// and the stacking, returning and returned handlers set it to stop the loop.
        /// </summary>
        private readonly ManualResetEvent holdBillEvent = new ManualResetEvent(true);
        /// <summary>
        /// Starts with the validator, connection, blocked and payments-sender flags raised, so the
        /// module stays out of Idle until each source reports itself ready. Uninitialize restores
        /// this same value.
        /// </summary>
        private volatile PR_ERROR_TYPE errorType = PR_ERROR_TYPE.VALIDATOR | PR_ERROR_TYPE.CONNECTION | PR_ERROR_TYPE.BLOCKED | PR_ERROR_TYPE.PAYMENTS_SENDER;
        /// <summary>
        /// Receive duration after which a refused close logs a validator timeout event.
        /// </summary>
        private readonly TimeSpan payBeginTimeOut = TimeSpan.FromMinutes(5d);
        private bool canTestPrint = true;
        /// <summary>
        /// Reset while a bill is being stacked and set once OnBillStacked has finished with it.
        /// CompleteReceiveInternal waits on it so that a payment is not closed in the middle of
        /// spreading a bill.
        /// </summary>
        private readonly ManualResetEvent billStackingAllowEvent = new ManualResetEvent(true);

        /// <summary>
        /// Resolved on first access and cached; the other collaborator properties below use the
        /// same lazy pattern.
        /// </summary>
        protected IServiceDictionary ServiceDictionary
        {
            get { return serviceDictionary ?? (serviceDictionary = DependencyManager.Resolve<IServiceDictionary>()); }
        }

        /// <summary>
        /// Found printers in search order; index 0 is the default printer. Each printer search
        /// empties and refills the list on a thread-pool thread.
        /// </summary>
        public List<IPrinter> Printers { get; private set; } = new List<IPrinter>(1);

        public static bool UseTermalPrinter { get; set; } = true;

        /// <summary>
        /// Prints a receipt for every service that has a pay id. A service goes to the second
        /// printer when its UseSecondPrinter service value is true. Any exception is logged and
        /// swallowed.
        /// </summary>
        [OnBackgroundThread]
        public void PrintChecks()
        {
            // [OnBackgroundThread] has no weaver in this build, so the receipts are printed on a
            // worker thread here: the payment page does not wait for the printer.
            Task.Run(() => PrintChecksOnWorkerThread());
        }

        private void PrintChecksOnWorkerThread()
        {
            try
            {
                PrintChecksInternal(id => ServiceDictionary.GetValue<bool>(id, "UseSecondPrinter"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Finishes the current service as one paid payment. It opens the service in the database
        /// if there is no pay id, marks it paid, optionally prints receipts, stores the XML
        /// receipt, then closes the payment and returns the module to Idle.
        /// </summary>
        public void PayAndCloseCurrentItem(bool printChecks = false)
        {
            Logger.DebugFormat("Оплата текущего сервиса, печать чеков: {0}", printChecks);
            IClientService current = ClientServiceManager.CurrentItem;
            // CurrentItem is null when the manager has no current service; the method then only
            // logs and leaves the state untouched.
            if (current == null)
            {
                Logger.FatalFormat("В списке платежей (количество = {0}) не удалось найти неоплаченый. ", ClientServiceManager.ClientServices.Count);
                return;
            }
            OpenPayment();
            // Marked paid before CheckPaymentsAmount runs, so that check, which only looks at
            // unpaid services, never flags this one.
            current.IsPaid = true;
            Logger.InfoFormat("Платеж #{0} открыт", current.PayId);
            Logger.InfoFormat("Всего получено: {0}. Комиссия: {1}. К оплате: {2}", current.TotalCashSum.ToString("n2"), current.TotalCommSum.ToString("n2"), current.TotalPaySum.ToString("n2"));
            if (printChecks)
            {
                PrintChecks();
            }
            // CreateXMLCheck inside this call renders the receipt again and refreshes
            // DigitalSignature before the signature is stored as a payment parameter.
            PrintXMLCheck(current);
            CheckPaymentsAmount();
            // Closes with whatever StatusCodeId and PayDesc the service carries.
            PaymentContextManager.ClosePayment(current.PayId, current.StatusCodeId, current.PayDesc, null);
            Logger.InfoFormat("Платеж  #{0} закрыт", current.PayId);
            SetState(PrState.Idle);
            OnPaymentOkClosed();
            Logger.Debug("Оплата текущего сервиса завершена");
        }

        /// <summary>
        /// Gives the current service a pay id and opens its payment row in its own committed
        /// transaction. Nothing happens if the service already has a pay id.
        /// </summary>
        private void OpenPayment()
        {
            IClientService current = ClientServiceManager.CurrentItem;
            if (current.PayId == 0L)
            {
                current.PayOpenTime = DateTime.UtcNow;
                int terminalId = Certificates.GetTerminalID(null);
                // A non-zero kiosk lock id is reused as the pay id and marked as sent, so this
                // payment consumes that lock. Otherwise a new unique id is generated from the
                // terminal id.
                if (current.KioskLockId != 0L)
                {
                    Logger.Info("Для формирования номера платежа используется блокировка");
                    current.PayId = current.KioskLockId;
                    PaymentContextManager.MarkKioskLockAsSent(current.KioskLockId);
                }
                else
                {
                    current.PayId = DispatcherCommon.GetUniqueId(terminalId, true);
                }
                // The XML receipt and signature are attached as hidden variables before the
                // payment row is opened.
                AddXmlCheck(current);
                try
                {
                    transaction = PaymentContextManager.OpenPayment(current, null, null);
                    // A null transaction from OpenPayment means there is nothing to commit, and
                    // the method returns quietly.
                    if (transaction == null)
                    {
                        return;
                    }
                    transaction.Commit();
                    // Cleared after commit so the shared field does not hand a finished
                    // transaction to the next OpenPayment or AddPaymentBill call.
                    transaction = null;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    transaction?.Rollback();
                    // Any opened transaction is rolled back first. The error is then rethrown as a
                    // plain Exception that carries only the original message.
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Renders the service's receipt into its hidden PaymentCheck variable. When the render
        /// produced a signature, it is also stored in the DigitalSignature variable. CreateXMLCheck
        /// is what sets DigitalSignature, so it has to run before the property is read.
        /// </summary>
        private void AddXmlCheck(IClientService service)
        {
            Logger.InfoFormat("Создание XML чека, сервис {0}", service.ServiceId);
            string check = CreateXMLCheck(service);
            service["PaymentCheck", VariableType.Hidden] = check;
            if (!string.IsNullOrEmpty(DigitalSignature))
            {
                service["DigitalSignature", VariableType.Hidden] = DigitalSignature;
            }
        }

        /// <summary>
        /// Pays every client service in one call. With more than one service, the first service's
        /// pay id is created up front and passed to each payment as the shared parent id. Example:
        /// with three services the first gets pay id P, and all three are opened with parent P. A
        /// failure in one service propagates and stops the loop, and the earlier services stay
        /// paid.
        /// </summary>
        public void PayClientServices()
        {
            long? sharedPayId = null;
            BindingList<IClientService> services = ClientServiceManager.ClientServices;
            if (services.Count > 1)
            {
                sharedPayId = AttachParentPayId(services[0]);
                Logger.InfoFormat("Кол-во сервисов > 1, формируем parentPayId = {0}", sharedPayId);
            }
            Logger.InfoFormat("Оплата сервисов...");
            foreach (IClientService service in services)
            {
                // Each service takes the payment method chosen for the whole context.
                service.PaymentMethod = ClientServiceContext.PayMethod;
                PayClientService(service, sharedPayId);
            }
            Logger.InfoFormat("Сервисы оплачены успешно");
        }

        /// <summary>
        /// Opens and immediately closes one service's payment inside a single transaction, then
        /// marks the service paid.
        /// </summary>
        public void PayClientService(IClientService service, long? sharedPayId = null)
        {
            Logger.InfoFormat("Оплата сервиса {0}", service.ServiceId);
            // A service that already owns a pay id keeps it. An example is the first service after
            // PayClientServices has created its id.
            if (service.PayId == 0L)
            {
                AttachParentPayId(service);
                Logger.InfoFormat("PayId создан {0} - {1}", service.PayId, service.PayOpenTime);
            }
            AddXmlCheck(service);
            SQLiteTransaction paymentTransaction = null;
            try
            {
                Logger.InfoFormat("Открытие платежа, сервис {0}", service.ServiceId);
                paymentTransaction = PaymentContextManager.OpenPayment(service, sharedPayId, null);
                Logger.InfoFormat("Платеж открыт, сохранение... (сервис {0})", service.ServiceId);
                // Close runs in the same transaction as open, so both are committed together or
                // rolled back together.
                PaymentContextManager.ClosePayment(service, paymentTransaction);
                Logger.InfoFormat("Платеж сохранен (сервис {0})", service.ServiceId);
                // With no transaction the method returns before IsPaid is set, so the service
                // stays unpaid in memory.
                if (paymentTransaction == null)
                {
                    return;
                }
                paymentTransaction.Commit();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                paymentTransaction?.Rollback();
                throw new Exception(ex.Message);
            }
            service.IsPaid = true;
        }

        /// <summary>
        /// Returns the service's pay id. When the id is zero it is first created from the kiosk
        /// lock id or a fresh unique id. PayOpenTime is stamped in UTC if missing.
        /// PayClientServices uses the returned id as the shared parent.
        /// </summary>
        private long AttachParentPayId(IClientService service)
        {
            Logger.InfoFormat("Создание PayID для сервиса {0}", service.ServiceId);
            if (service.PayId == 0L)
            {
                Logger.InfoFormat("PayID пуст, генерация нового (сервис {0})", service.ServiceId);
                if (service.KioskLockId != 0L)
                {
                    Logger.Info("Для формирования номера платежа используется блокировка");
                    service.PayId = service.KioskLockId;
                    PaymentContextManager.MarkKioskLockAsSent(service.KioskLockId);
                }
                else
                {
                    service.PayId = DispatcherCommon.GetUniqueId(Certificates.TerminalID, true);
                }
                Logger.InfoFormat("PayID = {0} (сервис {1})", service.PayId, service.ServiceId);
            }
            else
            {
                Logger.InfoFormat("PayId уже создан {0} (сервис {1})", service.PayId, service.ServiceId);
            }
            // An existing open time is kept, so repeated calls do not move the time printed on the
            // receipt.
            if (!service.PayOpenTime.HasValue)
            {
                service.PayOpenTime = DateTime.UtcNow;
            }
            Logger.InfoFormat("PayOpenTime = {0} (сервис {1})", service.PayOpenTime, service.ServiceId);
            return service.PayId;
        }

        public int TerminalId { get; private set; }

        /// <summary>
        /// The setter raises PropertyChanged. AutoSearchPrinters clears the property for the search
        /// and restores it one second after the search ends.
        /// </summary>
        public bool CanSearchPrinter
        {
            get { return canSearchPrinter; }
            set
            {
                canSearchPrinter = value;
                OnPropertyChanged("CanSearchPrinter");
            }
        }

        public string PaymentReceiverError { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged so bindings see the new value.
        /// </summary>
        public bool CanTestPrint
        {
            get { return canTestPrint; }
            set
            {
                canTestPrint = value;
                OnPropertyChanged("CanTestPrint");
            }
        }

        /// <summary>
        /// Static and read straight from the printer settings on every access. When true, printer
        /// faults are logged but do not raise the PRINTER flag.
        /// </summary>
        public static bool WorkWithoutPrinter
        {
            private get { return Settings.PrintersSettings.WorkWithoutPrinter; }
            set { Settings.PrintersSettings.WorkWithoutPrinter = value; }
        }

        public IClientService CurrentItem
        {
            get { return ClientServiceManager.CurrentItem; }
        }

        protected IClientServiceManager ClientServiceManager
        {
            get { return clientServiceManager ?? (clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); }
        }

        protected IClientServiceContext ClientServiceContext
        {
            get { return clientServiceContext ?? (clientServiceContext = DependencyManager.Resolve<IClientServiceContext>()); }
        }

        /// <summary>
        /// Resolved on every access rather than cached.
        /// </summary>
        private static Settings Settings
        {
            get { return DependencyManager.Resolve<Settings>(); }
        }

        public bool IsInitialized { get; private set; }

        public PrState State
        {
            get { return state; }
        }

        public PR_ERROR_TYPE ErrorType
        {
            get { return errorType; }
        }

        public ICashValidator Validator { get; private set; }

        /// <summary>
        /// Returns the first printer or null. The setter writes index 0 and so needs at least one
        /// printer in the list.
        /// </summary>
        public IPrinter DefaultPrinter
        {
            get { return Printers.FirstOrDefault(); }
            private set { Printers[0] = value; }
        }

        public ValidatorState BillValidatorState
        {
            get { return Validator.CurrentState; }
        }

        public string PaymentsServiceURL
        {
            get { return Settings.NetworkSettings.PaymentsServiceURL; }
        }

        public IRemoteController RemoteController
        {
            get { return remoteController ?? (remoteController = DependencyManager.Resolve<IRemoteController>()); }
        }

        public IConnectionManager ConnectionManager
        {
            get { return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        public IDBPaymentContext PaymentContextManager
        {
            get { return paymentContextManager ?? (paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>()); }
        }

        public ITerminalService TerminalContextManager
        {
            get { return terminalContextManager ?? (terminalContextManager = DependencyManager.Resolve<ITerminalService>()); }
        }

        public IDBEventManager EventManager
        {
            get { return eventManager ?? (eventManager = DependencyManager.Resolve<IDBEventManager>()); }
        }

        private IDBSettingsConfig DbSettingsConfig
        {
            get { return _dbSettingsConfig ?? (_dbSettingsConfig = DependencyManager.Resolve<IDBSettingsConfig>()); }
        }

        public IStatisticAccounter StatisticAccounter
        {
            get { return statisticAccounter ?? (statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>()); }
        }

        /// <summary>
        /// Reports Unknown when there is no default printer.
        /// </summary>
        public PrinterState PrinterState
        {
            get { return DefaultPrinter?.PrinterState ?? PrinterState.PrinterStateIndefinite; }
        }

        /// <summary>
        /// Closing the service menu re-applies the current flags. OR-ing errorType with itself
        /// changes nothing, but SetErrorType re-runs its state logic and raises the StateIdle or
        /// StateError event that was held back while the menu was open.
        /// </summary>
        public bool ServiceMenuActive
        {
            get { return serviceMenuActive; }
            set
            {
                serviceMenuActive = value;
                OnPropertyChanged("ServiceMenuActive");
                if (!value)
                {
                    SetErrorType(errorType, true);
                }
            }
        }

        /// <summary>
        /// Signature text from the last receipt render whose template contained a signature
        /// element. A render without one sets it to null.
        /// </summary>
        public string DigitalSignature { get; set; }

        public event EventHandler StateError;
        public event EventHandler StateIdle;
        public event EventHandler ServiceUnavailable;
        public event EventHandler<PaymentEventArgs> PaymentStarted;
        public event EventHandler PaymentAllowed;
        public event EventHandler PaymentProhibited;
        public event EventHandler<PaymentEventArgs> BillAccepted;
        public event EventHandler PaymentOkClosed;
        public event EventHandler PaymentCancelClosed;
        public event EventHandler ValidatorIdle;
        public event EventHandler ValidatorBusy;
        public event EventHandler<NominalEventArgs> FirstBillIncorrect;
        public event EventHandler<NominalEventArgs> BillIncorrect;
        public event EventHandler<MessageEventArgs> MessageShow;
        public event EventHandler<AmountEventArgs> PaymentAmountExceeded;
        public event EventHandler<AmountEventArgs> PaymentAmountLess;
        public event EventHandler<AmountEventArgs> AllPaymentAmountMoreAllMaxPay;
        private event EventHandler StateChanged;
        public event EventHandler Initialized;
        public event EventHandler NeedAdditionalService;
        public event EventHandler BillStackingComplete;

        /// <summary>
        /// Sets the module up. It subscribes to the enable and disable notifications of the
        /// connection manager, remote controller and payments sender, and checks the database and
        /// certificate. It then closes payments left open, creates the validator and starts a
        /// printer search.
        /// </summary>
        public void Initialize()
        {
            Logger.Info("Инициализация модуля...");
            // A second call tears the module down first, so handlers are not subscribed twice to
            // these sources.
            if (IsInitialized)
            {
                Logger.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }
            ConnectionManager.EnableReceivePayments += OnEnableReceivePayments;
            ConnectionManager.DisableReceivePayments += OnDisableReceivePayments;
            RemoteController.EnableReceivePayments += OnEnableReceivePayments;
            RemoteController.DisableReceivePayments += OnDisableReceivePayments;
            paymentsSender = DependencyManager.Resolve<IPaymentsSender>();
            paymentsSender.EnableReceivePayments += OnEnableReceivePayments;
            paymentsSender.DisableReceivePayments += OnDisableReceivePayments;
            IDBManager dbManager = DependencyManager.Resolve<IDBManager>();
            // Syncs the connection, blocked and payments-sender flags with each source's current
            // state. paymentsSender is resolved just above; otherwise its flag would keep its
            // starting value.
            UpdatePaymentNotifierData();
            try
            {
                // StateError is raised unconditionally at start, because errorType always starts
                // with flags set.
                OnStateError();
                if (dbManager.HasError)
                {
                    SetErrorType(PR_ERROR_TYPE.DATABASE, true);
                }
                if (Certificates.GetTerminalCertificate() == null)
                {
                    Logger.Error("Сертификат терминала не загружен!");
                    SetErrorType(PR_ERROR_TYPE.CERTIFICATE, true);
                }
                else
                {
                    TerminalId = Certificates.TerminalID;
                }
                // Payments still open from an earlier run are closed before any new receive
                // begins.
                int closedCount = PaymentContextManager.CloseAllPayments();
                if (closedCount > 0)
                {
                    Logger.InfoFormat("Закрыто {0} ранее открытых платежей", closedCount);
                }
            }
            catch (Exception ex)
            {
                // Any failure in this block, even one from the database, is recorded as the
                // CERTIFICATE flag. Initialization then stops before the validator and printers
                // are set up, and IsInitialized stays false.
                Logger.Error(ex.Message);
                SetErrorType(PR_ERROR_TYPE.CERTIFICATE, true);
                return;
            }
            // From here on every SetState updates PaymentProcessing.PaymentReceiverState through
            // this handler.
            StateChanged += PaymentsReceiverStateChanged;
            string validatorType = DbSettingsConfig.GetConfigValue(KioskConfigParameters.Validator);
            string validatorPort = DbSettingsConfig.GetConfigValue(KioskConfigParameters.ComPort);
            // Empty settings fall back to automatic detection and the port value -1, which is
            // passed to CashValidator.Create as is.
            if (string.IsNullOrEmpty(validatorType))
            {
                validatorType = Validators.Auto.ToString();
            }
            if (string.IsNullOrEmpty(validatorPort))
            {
                validatorPort = "-1";
            }
            // Enum.Parse throws for a name that is not a Validators member, and this call lies
            // outside the try above.
            Validators device = (Validators)Enum.Parse(typeof(Validators), validatorType);
            InitializeValidator(device, validatorPort);
            IPrinterFactory printerFactory = DependencyManager.Resolve<IPrinterFactory>();
            if (printerFactory != null)
            {
                // One-shot subscription: OnPrinterSearchEnded removes itself when the first search
                // completes.
                printerFactory.SearchEnded += OnPrinterSearchEnded;
            }
            SearchPrinters();
            IsInitialized = true;
            OnInitialized();
            Logger.Info("Инициализация модуля выполнена");
        }

        /// <summary>
        /// Creates and opens the validator for the given device and port, subscribes to every
        /// device event and records the detected model. Any ValidatorException leaves the VALIDATOR
        /// flag raised and logs a not-found event.
        /// </summary>
        public void InitializeValidator(Validators device, string port)
        {
            // The list of physical COM ports is stored in the kiosk config before the device is
            // probed.
            UpdateComPorts();
            try
            {
                Validator = CashValidator.Create(device, port);
                Validator.AcceptingBill += OnValidatorAcceptingBill;
                Validator.BillJammed += ValidatorOnBillJammed;
                Validator.BillReturned += ValidatorOnBillReturned;
                Validator.BillStacked += OnBillStacked;
                Validator.Busy += ValidatorOnBusy;
                Validator.CassetteFull += ValidatorOnCassetteFull;
                Validator.CassetteRemoved += ValidatorOnCassetteRemoved;
                Validator.Cheated += ValidatorOnCheated;
                Validator.Disabled += ValidatorOnDisabled;
                Validator.EscrowBill += OnValidatorEscrowBill;
                Validator.Failure += ValidatorOnFailure;
                Validator.HoldingBill += ValidatorOnHoldingBill;
                Validator.Idling += OnValidatorIdle;
                Validator.Initializing += OnValidatorInitializing;
                Validator.Pause += ValidatorOnPause;
                Validator.PowerUp += ValidatorOnPowerUp;
                Validator.RejectingBill += ValidatorOnRejectingBill;
                Validator.ReturningBill += ValidatorOnReturningBill;
                Validator.StackingBill += ValidatorOnStackingBill;
                Validator.Open();
                // Compares the stored port with the one the validator actually opened. A different
                // non-empty stored port blocks payment taking with the BLOCKED flag. That flag
                // clears only when the remote controller reports payments enabled or Initialize
                // runs again.
                string savedPort = DbSettingsConfig.GetConfigValue(KioskConfigParameters.ComPort);
                if (!string.IsNullOrEmpty(savedPort) && !Validator.PortName.Equals(savedPort))
                {
                    EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorComPortChanged, "Произошла смена COM порта купюроприменика");
                    Logger.InfoFormat("Произошла смена COM порта купюроприменика");
                    PaymentReceiverError = " Произошла смена COM порта купюроприменика";
                    SetErrorType(PR_ERROR_TYPE.BLOCKED, true);
                }
                // With automatic detection, the found type and port are saved after the
                // comparison. A first run with no stored port is therefore not blocked, and later
                // runs compare against this port.
                if (device == Validators.Auto)
                {
                    DbSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters.Validator, Validator.ValidatorType.ToString(), null);
                    DbSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters.ComPort, Validator.PortName, null);
                }
                Logger.InfoFormat("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}", Validator.PartNumber, Validator.SerialNumber, Validator.PortName);
                DependencyManager.Resolve<IDBKioskDeviceManager>().AddToKioskDevices(DeviceType.Validator, Validator.PartNumber, Validator.SerialNumber, string.Empty);
                string selectedValidator = Validator.ValidatorType.ToString();
                // The settings file is written only when the selected validator name actually
                // changes.
                if (Settings.ValidatorSettings.SelectedValidator != selectedValidator)
                {
                    Settings.ValidatorSettings.SelectedValidator = selectedValidator;
                    DependencyManager.Resolve<SettingsManager>().Save();
                }
            }
            catch (ValidatorException ex)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorNotFound, null);
            }
        }

        /// <summary>
        /// Stores the sorted physical ports as one string with each name followed by a semicolon.
        /// Example: COM3 and COM1 give COM1;COM3; . With no ports the string is empty, and
        /// UpdateConfig leaves the stored list unchanged.
        /// </summary>
        private void UpdateComPorts()
        {
            StringBuilder ports = new StringBuilder("");
            foreach (string port in SerialPortManager.PhysicalPorts.OrderBy(p => p))
            {
                ports.Append(port + ";");
            }
            UpdateConfig(KioskConfigParameters.ComPortsList, ports.ToString());
        }

        private void UpdatePrinterManagerStatus()
        {
            UpdateConfig(KioskConfigParameters.EnablePrinterManager, Settings.PrintersSettings.UsePrinterManager.ToString());
        }

        /// <summary>
        /// Writes a kiosk config value only when the new value is non-empty and differs from the
        /// stored one, and logs the change.
        /// </summary>
        private void UpdateConfig(KioskConfigParameters param, string currentValue)
        {
            string previousValue = DbSettingsConfig.GetConfigValue(param);
            if (!string.IsNullOrEmpty(currentValue) && currentValue != previousValue)
            {
                Logger.InfoFormat(string.Format("Изменен параметр {0} с {1} на {2}", param, previousValue, currentValue));
                DbSettingsConfig.AddToKioskConfigSettings(param, currentValue, null);
            }
        }

        /// <summary>
        /// Unsubscribes itself, so only the first completed search reaches this handler.
        /// </summary>
        private void OnPrinterSearchEnded(object sender, EventArgs e)
        {
            IPrinterFactory printerFactory = DependencyManager.Resolve<IPrinterFactory>();
            if (printerFactory != null)
            {
                printerFactory.SearchEnded -= OnPrinterSearchEnded;
            }
        }

        public InitializePriority InitPriority
        {
            get { return InitializePriority.Normal; }
        }

        /// <summary>
        /// Starts a printer search on a thread-pool thread and returns at once. CanSearchPrinter
        /// stays false until the search finishes.
        /// </summary>
        public void SearchPrinters()
        {
            CanSearchPrinter = false;
            ThreadPool.QueueUserWorkItem(o => AutoSearchPrinters());
        }

        /// <summary>
        /// Runs one printer search under the searchPrinter lock. It waits for the connection
        /// manager to finish initializing, closes and drops the current printers, then initializes
        /// and adds each printer the factory finds.
        /// </summary>
        private void AutoSearchPrinters()
        {
            lock (searchPrinter)
            {
                // Blocks this pool thread, with no timeout, until the connection manager signals
                // that its initialization is done.
                ConnectionManager.InitializationHandle.WaitOne();
                Logger.InfoFormat("Поиск UsePrinterManager = {0}", Settings.PrintersSettings.UsePrinterManager);
                IPrinterFactory printerFactory = DependencyManager.Resolve<IPrinterFactory>();
                ClearPrinters();
                try
                {
                    foreach (IPrinter printer in printerFactory.SearchPrinters())
                    {
                        InitPrinter(printer);
                        // Runs after InitPrinter has subscribed the handlers. A printer that is
                        // not Ready therefore fires its state event into PrinterOnStateChanged and
                        // raises the flag there.
                        RefreshPrinterEvents(printer);
                        Printers.Add(printer);
                        OnPropertyChanged("Printers");
                    }
                    UpdatePrinterManagerStatus();
                }
                catch (Exception ex)
                {
                    PrinterException printerException = ex as PrinterException;
                    if (printerException != null)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", printerException.Message, printerException.StatusCode);
                    }
                    else
                    {
                        Logger.ErrorFormat("{0}", ex.Message);
                    }
                }
                finally
                {
                    // An empty list after the search, whether nothing was found or the search
                    // threw, logs a not-found event. It also blocks payments unless work without
                    // printer is allowed. A successful search does not clear the flag here; that
                    // happens when a printer reports Ready.
                    if (Printers.Count == 0)
                    {
                        EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterNotFound, null);
                        if (!WorkWithoutPrinter)
                        {
                            SetErrorType(PR_ERROR_TYPE.PRINTER, true);
                        }
                    }
                    // The search command is re-enabled only after a one-second pause.
                    Thread.Sleep(1000);
                    CanSearchPrinter = true;
                }
            }
        }

        /// <summary>
        /// Initializes the printer before subscribing to its events, then records its model and
        /// serial number as a kiosk device.
        /// </summary>
        private void InitPrinter(IPrinter printer)
        {
            IDBKioskDeviceManager deviceManager = DependencyManager.Resolve<IDBKioskDeviceManager>();
            printer.Init();
            printer.CoverStateChanged += PrinterOnCoverStateChanged;
            printer.Error += PrinterOnError;
            printer.PaperFeed += PrinterOnPaperFeed;
            printer.PaperSensorStateChanged += PrinterOnPaperSensorStateChanged;
            printer.PrinterStateChanged += PrinterOnStateChanged;
            deviceManager.AddToKioskDevices(DeviceType.Printer, printer.ModelName, printer.SerialNumber, string.Empty);
        }

        /// <summary>
        /// For a printer that is not Ready, asks it to fire its pending events, including a state
        /// change. The handlers then see a state that was set before they were attached.
        /// </summary>
        private void RefreshPrinterEvents(IPrinter printer)
        {
            if (printer.PrinterState == PrinterState.PrinterStateOnline)
            {
                return;
            }
            printer.CallPrinterStateChangedEvent = true;
            printer.CallEvents();
        }

        /// <summary>
        /// Closes every printer before detaching its handlers. When Close throws a
        /// PrinterException, that printer's handlers stay attached, the fault is logged and may
        /// raise PRINTER, and the loop continues. The list is emptied in every case.
        /// </summary>
        private void ClearPrinters()
        {
            foreach (IPrinter printer in Printers)
            {
                if (printer != null)
                {
                    try
                    {
                        printer.Close();
                        printer.CoverStateChanged -= PrinterOnCoverStateChanged;
                        printer.Error -= PrinterOnError;
                        printer.PaperFeed -= PrinterOnPaperFeed;
                        printer.PaperSensorStateChanged -= PrinterOnPaperSensorStateChanged;
                        printer.PrinterStateChanged -= PrinterOnStateChanged;
                    }
                    catch (PrinterException ex)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                        EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterSoftwareError, null);
                        if (!WorkWithoutPrinter)
                        {
                            SetErrorType(PR_ERROR_TYPE.PRINTER, true);
                        }
                    }
                }
            }
            Printers.Clear();
            OnPropertyChanged("Printers");
        }

        /// <summary>
        /// Null-conditional: a missing statistic accounter just skips the record.
        /// </summary>
        private void SaveStatistic(StatisticTypes type, int objectId, decimal value)
        {
            StatisticAccounter?.Add(type, objectId, value);
        }

        /// <summary>
        /// Tears the module down. It first waits for any validation and any bill in progress to
        /// end, and closes an open receive normally. It then closes the validator and printers and
        /// detaches every subscription. Flags and state return to their starting values, and
        /// exceptions are logged, not thrown.
        /// </summary>
        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");
            try
            {
                if (IsInitialized)
                {
                    // Polls once a second, with no upper bound, until the state leaves Validating.
                    if (State == PrState.Validating)
                    {
                        Logger.Info("...ожидаем завершения валидации реквизитов...");
                        while (State == PrState.Validating)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    // During a receive, waits for the validator to finish taking or returning a
                    // bill, then closes the open payments with CompleteReceive(false).
                    if (State == PrState.Receiving)
                    {
                        while (Validator.IsReceivingMoney)
                        {
                            Logger.Info("...ожидаем завершения принятия(возврата) купюры...");
                            Thread.Sleep(TimeSpan.FromSeconds(1d));
                        }
                        Logger.Info("...закрываем открытый платеж...");
                        CompleteReceive(false);
                    }
                    try
                    {
                        if (Validator != null)
                        {
                            Logger.Info("...деинициализируем купюрник...");
                            Validator.Close();
                            Validator.AcceptingBill -= OnValidatorAcceptingBill;
                            Validator.BillJammed -= ValidatorOnBillJammed;
                            Validator.BillReturned -= ValidatorOnBillReturned;
                            Validator.BillStacked -= OnBillStacked;
                            Validator.Busy -= ValidatorOnBusy;
                            Validator.CassetteFull -= ValidatorOnCassetteFull;
                            Validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                            Validator.Cheated -= ValidatorOnCheated;
                            Validator.Disabled -= ValidatorOnDisabled;
                            Validator.EscrowBill -= OnValidatorEscrowBill;
                            Validator.Failure -= ValidatorOnFailure;
                            Validator.HoldingBill -= ValidatorOnHoldingBill;
                            Validator.Idling -= OnValidatorIdle;
                            Validator.Initializing -= OnValidatorInitializing;
                            Validator.Pause -= ValidatorOnPause;
                            Validator.PowerUp -= ValidatorOnPowerUp;
                            Validator.RejectingBill -= ValidatorOnRejectingBill;
                            Validator.ReturningBill -= ValidatorOnReturningBill;
                            Validator.StackingBill -= ValidatorOnStackingBill;
                        }
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                        SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                        EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorSoftwareError, null);
                    }
                    IPrinterFactory printerFactory = DependencyManager.Resolve<IPrinterFactory>();
                    if (printerFactory != null)
                    {
                        printerFactory.SearchEnded -= OnPrinterSearchEnded;
                    }
                    ClearPrinters();
                    try
                    {
                        if (Printers.Count > 1 && Printers[1] != null)
                        {
                            Logger.Info("...деинициализируем принтер 2...");
                            ThreadPool.QueueUserWorkItem(o => Printers[1].Close());
                        }
                    }
                    catch (PrinterException ex)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                        EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterSoftwareError, null);
                    }
                    ConnectionManager.EnableReceivePayments -= OnEnableReceivePayments;
                    ConnectionManager.DisableReceivePayments -= OnDisableReceivePayments;
                    RemoteController.EnableReceivePayments -= OnEnableReceivePayments;
                    RemoteController.DisableReceivePayments -= OnDisableReceivePayments;
                    paymentsSender.EnableReceivePayments -= OnEnableReceivePayments;
                    paymentsSender.DisableReceivePayments -= OnDisableReceivePayments;
                    state = PrState.NotInitialized;
                    // Back to the initial flag set, so a later Initialize starts blocked until the
                    // sources report ready.
                    errorType = PR_ERROR_TYPE.VALIDATOR | PR_ERROR_TYPE.CONNECTION | PR_ERROR_TYPE.BLOCKED | PR_ERROR_TYPE.PAYMENTS_SENDER;
                    IsInitialized = false;
                    Logger.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    Logger.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Starts taking money for the selected services. Each service is checked, its cash total
        /// is reset and its payment info is copied into variables. The validator is then enabled
        /// and the module enters Receiving.
        /// </summary>
        public void BeginReceive()
        {
            // An empty service list is not an error; the call does nothing.
            if (ClientServiceManager.ClientServices.Count == 0)
            {
                return;
            }
            // Starting outside Idle raises the VALIDATOR flag and throws. Because the state is not
            // Receiving, SetErrorType moves the module to Error.
            if (state != PrState.Idle)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", "Модуль не готов к приему платежа", ValidatorStatusCode.ModuleNotReady);
                SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorSoftwareError, null);
                throw new Exception("Модуль не готов к приему платежа");
            }
            foreach (IClientService service in ClientServiceManager.ClientServices)
            {
                // A service without an id or properties aborts the start by throwing, before the
                // validator is enabled.
                if (service.ServiceId <= 0 || service.Properties == null)
                {
                    throw new Exception("Реквизиты не указаны");
                }
                Logger.InfoFormat("Сервис: #{0}. Платеж #{1}. Реквизиты: {2}", service.ServiceId, service.KioskLockId, service.PropsStr);
                // A null Service means the service is inactive. The module is set to Idle and
                // ServiceUnavailable is raised for it.
                if (service.Service == null)
                {
                    SetState(PrState.Idle);
                    OnServiceUnavailable();
                    Logger.WarnFormat("Сервис #{0} неактивен. Прием платежа невозможен", service.ServiceId);
                    return;
                }
                else
                {
                    Logger.InfoFormat("Сервис #{0} активен. Прием платежа возможен", service.ServiceId);
                    // Totals and open time are reset so a retried service starts from zero cash.
                    service.TotalCashSum = decimal.Zero;
                    service.PayOpenTime = null;
                    payBegin = DateTime.Now;
                    UpdatePaymentInfo(service);
                }
            }
            try
            {
                ClientServiceManager.CurrentIndex = 0;
                // Validator failures here raise the VALIDATOR flag, while any other exception is
                // only logged. In both cases the state does not become Receiving and
                // PaymentStarted is not raised.
                Validator.Enable(true);
                SetState(PrState.Receiving);
                // PaymentStarted carries no payment info at this point.
                OnPaymentStarted(null);
            }
            catch (ValidatorException ex)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorSoftwareError, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Copies every readable public property of the service's PayInfo into the service's
        /// variables under the property's name. An existing variable of that name gets its value
        /// overwritten and its type forced to Internal.
        /// </summary>
        private void UpdatePaymentInfo(IClientService serviceVariable)
        {
            PaymentInfo payInfo = serviceVariable.PayInfo;
            PropertyInfo[] properties = payInfo.GetType().GetProperties();
            for (int index = 0; index < properties.Length; index++)
            {
                PropertyInfo pi = properties[index];
                Variable existing = serviceVariable.Variables.FirstOrDefault(@var => @var.Name == pi.Name);
                MethodInfo getter = pi.GetGetMethod();
                if (getter != null)
                {
                    object value = getter.Invoke(payInfo, null);
                    if (existing != null)
                    {
                        existing.Value = value;
                        existing.VarType = VariableType.Internal;
                    }
                    else
                    {
                        serviceVariable.Variables.Add(new Variable(pi.Name, value, VariableType.Internal));
                    }
                }
            }
        }

        /// <summary>
        /// Public close for a running receive. It throws unless the module is Receiving, and closes
        /// with the OK status.
        /// </summary>
        public void CompleteReceive(bool force = false)
        {
            if (state != PrState.Receiving)
            {
                throw new Exception("Модуль не готов к завершению принятия платежа");
            }
            CompleteReceiveInternal(PaymentStatus.PsOK, force);
        }

        /// <summary>
        /// Logs a validator timeout event when the current receive started more than five minutes
        /// ago. With no receive in progress nothing is logged.
        /// </summary>
        private void CheckAndReportValidatorIssue()
        {
            if (payBegin.HasValue)
            {
                if (payBegin.Value.Add(payBeginTimeOut) < DateTime.Now)
                {
                    EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorNonRespond, null);
                }
            }
        }

        /// <summary>
        /// Closes the running receive with the given status when the validator allows it. It
        /// disables the validator, waits up to 30 seconds for a bill being stacked, closes every
        /// opened payment and raises the event that matches the final status.
        /// </summary>
        private void CompleteReceiveInternal(PaymentStatus status, bool force = false)
        {
            bool canClose = true;
            // Only these validator states count as closable; any other state keeps the payment
            // open unless force is set.
            ValidatorState[] closableStates = new ValidatorState[] { ValidatorState.Idling, ValidatorState.Disabled, ValidatorState.BillReturned };
            // When the VALIDATOR flag is raised, the validator is not disabled and the close is
            // refused unless forced.
            if ((errorType & PR_ERROR_TYPE.VALIDATOR) == 0)
            {
                try
                {
                    Validator.Disable();
                }
                catch (ValidatorException ex)
                {
                    Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                }
            }
            else
            {
                canClose = false;
            }
            if (!closableStates.Contains(Validator.CurrentState))
            {
                canClose = false;
            }
            // A zero timeout tests the stacking handle without blocking; the code waits, up to 30
            // seconds, only when a bill is in progress. Example: a bill still being spread after
            // 30 seconds leaves canClose false.
            if (!billStackingAllowEvent.WaitOne(0))
            {
                Logger.DebugFormat("bse wait...");
                if (!billStackingAllowEvent.WaitOne(TimeSpan.FromSeconds(30d)))
                {
                    canClose = false;
                    Logger.DebugFormat("bse wait completed with error");
                }
                else
                {
                    Logger.DebugFormat("bse wait completed");
                }
            }
            // force overrides every check above, including a stack still in progress.
            if (force)
            {
                canClose = true;
            }
            if (canClose)
            {
                try
                {
                    SetState(PrState.Closing);
                    // Underfunded unpaid payments get their error status and description before
                    // they are closed.
                    CheckPaymentsAmount();
                    bool hasPayments = false;
                    foreach (IClientService service in ClientServiceManager.ClientServices)
                    {
                        // Only services that reached a pay id have a payment row; the others are
                        // skipped. Each closed payment first gets its XML receipt stored.
                        if (service.PayId != 0L)
                        {
                            PrintXMLCheck(service);
                            hasPayments = true;
                            PaymentContextManager.ClosePayment(service.PayId, service.StatusCodeId, service.PayDesc, null);
                            if (service == CurrentItem || service.PayId == parentPayId)
                            {
                                Logger.InfoFormat("Платеж #{0} закрыт со статусом {1}", service.PayId, status);
                            }
                        }
                    }
                    // Only an error close prints receipts from here.
                    if (status == PaymentStatus.PsError)
                    {
                        PrintChecksInternal(null);
                    }
                    // An OK close with no payment opened at all is reported as a cancel. Example:
                    // the customer stops before any bill is stacked, so PaymentCancelClosed is
                    // raised instead of PaymentOkClosed.
                    if (!hasPayments && status == PaymentStatus.PsOK)
                    {
                        status = PaymentStatus.PsCancel;
                    }
                }
                finally
                {
                    // Runs even when closing throws, so the session fields are cleared and the
                    // state event is still raised.
                    payBegin = null;
                    parentPayId = null;
                    switch (status)
                    {
                        case PaymentStatus.PsOK:
                            SetState(PrState.Idle);
                            OnPaymentOkClosed();
                            break;
                        case PaymentStatus.PsCancel:
                            SetState(PrState.Idle);
                            OnPaymentCancelClosed();
                            break;
                        // An error close leaves the module in Error and disables the validator
                        // again before raising StateError.
                        case PaymentStatus.PsError:
                            SetState(PrState.Error);
                            Validator.Disable();
                            OnStateError();
                            break;
                    }
                }
            }
            else
            {
                // A refused close leaves the state unchanged, logs a timeout event after five
                // minutes and raises ValidatorBusy.
                CheckAndReportValidatorIssue();
                Logger.Info("Платеж не может быть закрыт в данный момент. Ошибка Валидатора.");
                Logger.InfoFormat("errorType = {0}, validator = {1}", errorType, Validator.CurrentState);
                OnValidatorBusy();
            }
        }

        /// <summary>
        /// Gives every unpaid service that already has a pay id an error status of 16 and a
        /// description with the amounts. A fixed-price service is flagged whenever it is unpaid;
        /// any other service only when its pay sum is below PayMin. With PayMin null the lifted
        /// comparison is false, so nothing is flagged. Example: PayMin 10 and a pay sum of 7.50
        /// give status 16.
        /// </summary>
        public void CheckPaymentsAmount()
        {
            foreach (IClientService service in ClientServiceManager.ClientServices)
            {
                if (!service.IsPaid && service.PayId != 0L)
                {
                    if (service.IsFixedPrice)
                    {
                        Logger.ErrorFormat("На платеж #{0} с фиксированной стоимостью было внесено: {1:n2} грн. а необходимо: {2:n2} грн.", service.PayId, service.TotalPaySum, service.UserMoneyInput.GetValueOrDefault(decimal.Zero));
                        service.StatusCodeId = 16;
                        service.PayDesc = string.Format("Платеж закрыт с ошибкой, так как он с фиксированной стоимостью и было внесено {0:n2} грн. необходимо было внести: {1:n2} грн.", service.TotalPaySum, service.UserMoneyInput.GetValueOrDefault(decimal.Zero));
                    }
                    else if (service.TotalPaySum < service.Service.Service.PayMin)
                    {
                        Logger.ErrorFormat("На платеж #{0} было внесено {1:n2} грн. минимальная сумма пополнения: {2:n2} грн.", service.PayId, service.TotalPaySum, service.Service.Service.PayMin.GetValueOrDefault(decimal.Zero));
                        service.StatusCodeId = 16;
                        service.PayDesc = string.Format("Платеж закрыт с ошибкой, так как было внесено {0:n2} грн. минимальная сумма пополнения: {1:n2} грн.", service.TotalPaySum, service.Service.Service.PayMin.GetValueOrDefault(decimal.Zero));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the session fields and disables the validator. Any exception, including one from
        /// the validator, is logged and swallowed.
        /// </summary>
        public void ClearAllImportantVars()
        {
            try
            {
                payBegin = null;
                parentPayId = null;
                CurrentDenomination = null;
                Validator?.Disable();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Prints receipts for all services with a pay id, working on a copy of the list so later
        /// changes do not affect the loop. The cut flag is true at positions 0, 3, 6 and so on in
        /// the full list. When the last receipt printed was not fully cut, a final full cut is made
        /// on every printer. Example: paid services at positions 0 and 1 give a full cut after the
        /// first and a separate cut at the end.
        /// </summary>
        private void PrintChecksInternal(Func<int, bool> secondPrinterFilter = null)
        {
            List<IClientService> services = new List<IClientService>(ClientServiceManager.ClientServices);
            bool fullCut = false;
            bool printed = false;
            for (int index = 0; index < services.Count; index++)
            {
                IClientService service = services[index];
                if (service.PayId != 0L)
                {
                    fullCut = index % 3 == 0;
                    // Accumulates whether any receipt was printed. The second-printer choice is
                    // false whenever no filter is given.
                    printed |= PrintCheck(fullCut, service, secondPrinterFilter != null && secondPrinterFilter(service.ServiceId), null);
                }
            }
            if (!fullCut & printed)
            {
                FullCutPaper();
            }
        }

        /// <summary>
        /// Cuts on every printer in the list, not only the one that printed.
        /// </summary>
        private void FullCutPaper()
        {
            foreach (IPrinter printer in Printers)
            {
                printer.FullCuttingPaper();
            }
        }

        /// <summary>
        /// Prints a ready template with no parameters on all printers; an empty or null template is
        /// ignored.
        /// </summary>
        public void PrintCheck(string check)
        {
            if (!string.IsNullOrEmpty(check))
            {
                DependencyManager.Resolve<ICheckPrint>()?.PrintCheck(Printers, check, new StringDictionary(), true, false, true, false);
            }
        }

        /// <summary>
        /// Renders the service's receipt through the XML receipt printer instead of paper and
        /// returns its text. The render also updates DigitalSignature.
        /// </summary>
        public string CreateXMLCheck(IClientService variable)
        {
            IXmlCheckPrint xmlCheckPrint = DependencyManager.Resolve<IXmlCheckPrint>();
            PrintCheck(false, variable, false, xmlCheckPrint);
            return xmlCheckPrint.Text;
        }

        /// <summary>
        /// Stores the rendered receipt as a parameter of the service's payment. The signature is
        /// stored too when the render produced one.
        /// </summary>
        public void PrintXMLCheck(IClientService variable)
        {
            PaymentContextManager.InsertPaymentParam(variable.PayId, "PaymentCheck", CreateXMLCheck(variable));
            if (!string.IsNullOrEmpty(DigitalSignature))
            {
                PaymentContextManager.InsertPaymentParam(variable.PayId, "DigitalSignature", DigitalSignature);
            }
        }

        /// <summary>
        /// Builds receipt parameters that need extra work: a decrypted voucher value, and credit
        /// fields taken from numbered variables. Each part has its own try, so a failure in one
        /// still lets the other add its parameters.
        /// </summary>
        private static StringDictionary GetCheckSpecificParams(IClientService currentItem)
        {
            StringDictionary parameters = new StringDictionary();
            try
            {
                Variable voucher = currentItem.Variables.FirstOrDefault(x => x.Name == "vaucher_crypt_value");
                if (voucher != null)
                {
                    // The encrypted voucher variable is decrypted with the terminal certificate's
                    // private key into vaucher_value.
                    parameters.Add("vaucher_value", DispatcherCommon.DecryptData(voucher.Value.ToString(), Certificates.GetTerminalCertificate().PrivateKey));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка при разшифровке ваучера. {0}", ex.Message), ex);
            }
            try
            {
                // Walks сумма1, сумма2 and so on while each amount is not above the cash received,
                // stopping at the first missing or empty one. It then steps back one index to the
                // last tier still within the cash. Example: cash 250 with сумма1=100, сумма2=200,
                // сумма3=300 stops at 3 and uses tier 2. With no сумма1 the index falls to 0, so
                // сумма0 and дата0 are looked up.
                int index = 0;
                Variable sumVariable;
                decimal sum;
                do
                {
                    index++;
                    sumVariable = currentItem.Variables.FirstOrDefault(x => x.Name == "сумма" + index);
                    if (sumVariable == null || string.IsNullOrEmpty(sumVariable.Value.ToString()))
                    {
                        break;
                    }
                    // Parsed with en-us rules and any number style, so 1,000.50 reads as 1000.50.
                    // An unparseable amount becomes 0 and lets the walk continue.
                    decimal.TryParse(sumVariable.Value.ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-us"), out sum);
                } while (!(sum > currentItem.TotalCashSum));
                index--;
                Variable creditSum = currentItem.Variables.FirstOrDefault(x => x.Name == "сумма" + index);
                Variable creditDate = currentItem.Variables.FirstOrDefault(x => x.Name == "дата" + index);
                Variable summaVariable = null;
                if (creditSum != null)
                {
                    summaVariable = new Variable("scarb_summa", creditSum.Value.ToString(), VariableType.Internal);
                }
                Variable dateVariable = null;
                if (creditDate != null)
                {
                    dateVariable = new Variable("scarb_date", creditDate.Value.ToString(), VariableType.Internal);
                }
                Variable kreditVariable = null;
                if (creditSum != null)
                {
                    decimal creditAmount;
                    decimal.TryParse(creditSum.Value.ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-us"), out creditAmount);
                    // scarb_kredit is the cash minus the chosen tier amount with two decimals.
                    // Example: cash 250 and tier 200 give 50.00. Group separators follow the
                    // current culture.
                    decimal kredit = currentItem.TotalCashSum - creditAmount;
                    kreditVariable = new Variable("scarb_kredit", kredit.ToString("N2"), VariableType.Internal);
                }
                if (kreditVariable != null)
                {
                    parameters.Add(kreditVariable.Name, kreditVariable.Value.ToString());
                }
                if (summaVariable != null)
                {
                    parameters.Add(summaVariable.Name, summaVariable.Value.ToString());
                }
                if (dateVariable != null)
                {
                    parameters.Add(dateVariable.Name, dateVariable.Value.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка при получении параметров кредита. {0}", ex.Message), ex);
            }
            return parameters;
        }

        /// <summary>
        /// Returns empty for null, the string itself for strings, and ToString otherwise.
        /// </summary>
        private string ValueForDictionary(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value as string ?? value.ToString();
        }

        /// <summary>
        /// Fills one receipt template for a service and sends it to checkPrint, which defaults to
        /// the resolved paper receipt printer. Returns true only when the template was handed over
        /// without an exception.
        /// </summary>
        private bool PrintCheck(bool fullCutt, IClientService currentItem, bool useSecondPrinter = false, ICheckPrint checkPrint = null)
        {
            if (checkPrint == null)
            {
                checkPrint = DependencyManager.Resolve<ICheckPrint>();
            }
            StringDictionary parameters = new StringDictionary();
            // Sources are merged in the order variables, properties, then the specific parameters.
            // Each overwrites the same key from the one before through the indexer.
            // StringDictionary keys ignore case, so names that differ only in case collide.
            if (currentItem.Variables.SafeCount() > 0)
            {
                foreach (Variable variable in currentItem.Variables)
                {
                    parameters[variable.Name] = ValueForDictionary(variable.Value);
                }
            }
            foreach (DictionaryEntry property in currentItem.Properties)
            {
                parameters[property.Key.ToString()] = ValueForDictionary(property.Value);
            }
            foreach (DictionaryEntry specific in GetCheckSpecificParams(currentItem))
            {
                parameters[specific.Key.ToString()] = ValueForDictionary(specific.Value);
            }
            // These fixed keys use Add, which throws if a variable or property already supplied
            // the key. In this block that only logs and skips the remaining kiosk fields; in the
            // next block it ends the print with false.
            try
            {
                parameters.Add("header", KioskData.GetKioskProperty(KioskPropertyKeys.CheckHeader));
                parameters.Add("footer", KioskData.GetKioskProperty(KioskPropertyKeys.CheckFooter));
                parameters.Add("terminal_addr", KioskData.GetKioskProperty(KioskPropertyKeys.CheckKioskAddress));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            try
            {
                // Pay id and terminal id are written with invariant culture. The open time is
                // converted from UTC to local time in the dd/MM/yyyy HH:mm:ss format.
                parameters.Add("pay_id", currentItem.PayId.ToString(CultureInfo.InvariantCulture));
                parameters.Add("terminal_id", TerminalId.ToString(CultureInfo.InvariantCulture));
                if (currentItem.PayOpenTime.HasValue)
                {
                    parameters.Add("date_time", currentItem.PayOpenTime.Value.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"));
                }
                // Provider, service, group and currency names come from the service's Service
                // object. A service without them ends in the catch and prints nothing.
                parameters.Add("provider_name", currentItem.Service.Service.Provider.ProviderName);
                parameters.Add("provider_descr", currentItem.Service.Service.Provider.ProviderDescription);
                parameters.Add("service_name", currentItem.Service.Service.ServiceName);
                parameters.Add("service_descr", currentItem.Service.Service.ServiceDescription);
                parameters.Add("group_name", currentItem.Service.Service.ServicesGroup.GroupName);
                parameters.Add("group_descr", currentItem.Service.Service.ServicesGroup.GroupDescription);
                parameters.Add("curr_name", currentItem.Service.Service.Currency.CurrencyName);
                parameters.Add("curr_short_name", currentItem.Service.Service.Currency.CurrencyShortName);
                parameters.Add("total_comm_sum", currentItem.TotalCommSum.ToString("n2"));
                parameters.Add("total_pay_sum", currentItem.TotalPaySum.ToString("n2"));
                parameters.Add("total_cash_sum", currentItem.TotalCashSum.ToString("n2"));
                Logger.InfoFormat("Печать чека #{0}...", currentItem.PayId);
                // Status 16 selects the service's problem template instead of the normal one.
                string template = currentItem.StatusCodeId == 16 ? currentItem.Service.Service.ProblemCheckTepmlate : currentItem.Service.Service.CheckTemplate;
                // A _need_print_check_ value of false skips printing and returns false.
                if (parameters.ContainsKey("_need_print_check_") && parameters["_need_print_check_"].Equals("false"))
                {
                    Logger.InfoFormat("Печать чека #{0} не требуется", currentItem.PayId);
                    return false;
                }
                checkPrint.PrintCheck(Printers, template, parameters, fullCutt, useSecondPrinter, true, false);
                // DigitalSignature is taken from the printer only when the template contains a
                // signature element; otherwise it is cleared.
                DigitalSignature = template.Contains("<signature") ? checkPrint.DigitalSignature : null;
            }
            catch (PrinterException ex)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return false;
            }
            finally
            {
                // The completion line is logged even when printing was skipped or failed.
                Logger.InfoFormat("Печать чека #{0} завершена", currentItem.PayId);
            }
            return true;
        }

        /// <summary>
        /// Prints a receipt for an edited payment from the given variables and service info, always
        /// with a full cut, and only when a first printer exists. Non-string variable values become
        /// empty strings. pay_id is copied from the payment_id variable, which the StringDictionary
        /// indexer returns as null when missing.
        /// </summary>
        public void PrintEditPaymentCheck(IList<Variable> editPayVar, ServiceInfo servInfo)
        {
            if (Printers.Count > 0 && Printers[0] != null)
            {
                ICheckPrint checkPrint = DependencyManager.Resolve<ICheckPrint>();
                StringDictionary parameters = new StringDictionary();
                if (editPayVar != null && editPayVar.Count != 0)
                {
                    foreach (Variable variable in editPayVar)
                    {
                        parameters[variable.Name] = variable.Value as string ?? string.Empty;
                    }
                }
                try
                {
                    parameters.Add("header", KioskData.GetKioskProperty(KioskPropertyKeys.CheckHeader));
                    parameters.Add("footer", KioskData.GetKioskProperty(KioskPropertyKeys.CheckFooter));
                    parameters.Add("terminal_addr", KioskData.GetKioskProperty(KioskPropertyKeys.CheckKioskAddress));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
                try
                {
                    parameters.Add("pay_id", parameters["payment_id"]);
                    parameters.Add("terminal_id", TerminalId.ToString(CultureInfo.InvariantCulture));
                    parameters.Add("provider_name", servInfo.Service.Provider.ProviderName);
                    parameters.Add("provider_descr", servInfo.Service.Provider.ProviderDescription);
                    parameters.Add("service_name", servInfo.Service.ServiceName);
                    parameters.Add("service_descr", servInfo.Service.ServiceDescription);
                    parameters.Add("group_name", servInfo.Service.ServicesGroup.GroupName);
                    parameters.Add("group_descr", servInfo.Service.ServicesGroup.GroupDescription);
                    parameters.Add("curr_name", servInfo.Service.Currency.CurrencyName);
                    parameters.Add("curr_short_name", servInfo.Service.Currency.CurrencyShortName);
                    Logger.InfoFormat("Печать чека #{0}...", parameters["payment_id"]);
                    checkPrint.PrintCheck(Printers, servInfo.Service.CheckTemplate, parameters, true, false, true, false);
                    Logger.InfoFormat("Печать чека #{0} завершена", parameters["payment_id"]);
                }
                catch (PrinterException ex)
                {
                    Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Raises or clears the given PR_ERROR_TYPE bits and re-evaluates the module state. With no
        /// bits left the module returns from Error to Idle. With any bit left, a running receive is
        /// closed with the error status on a pool thread; otherwise the module goes to Error. Idle
        /// and error events are not raised while the service menu is open.
        /// </summary>
        public void SetErrorType(PR_ERROR_TYPE setErrorType, bool @set)
        {
            Logger.DebugFormat("SetErrorType called: {0} ({1})", setErrorType, @set);
            if (@set)
            {
                // Example: errorType VALIDATOR|PRINTER with PRINTER cleared leaves VALIDATOR, so
                // the module stays in error.
                errorType |= setErrorType;
            }
            else
            {
                errorType &= ~setErrorType;
            }
            Logger.InfoFormat("Тип ошибки модуля: {0}", errorType);
            // StateIdle is raised on every call that leaves no bits, even when the state was
            // already Idle.
            if (errorType == PR_ERROR_TYPE.NONE)
            {
                if (state == PrState.Error)
                {
                    SetState(PrState.Idle);
                }
                if (!serviceMenuActive)
                {
                    OnStateIdle();
                }
            }
            else
            {
                // Closing runs on the thread pool because CompleteReceiveInternal can wait up to
                // 30 seconds for a stacking bill, and device event handlers call this method.
                // CompleteReceiveInternal sets Error when it can close; if it refuses, the state
                // stays Receiving.
                if (state == PrState.Receiving)
                {
                    Logger.Info("Платеж будет закрыт");
                    Logger.Info("Запуск потока...");
                    ThreadPool.QueueUserWorkItem(o => CompleteReceiveInternal(PaymentStatus.PsError, false));
                    return;
                }
                SetState(PrState.Error);
                if (!serviceMenuActive)
                {
                    OnStateError();
                }
            }
        }

        /// <summary>
        /// Keeps the bill in the validator on a pool thread until about seconds minus 10 have
        /// passed. The hold command is re-issued until the bill is stacked or returned.
        /// </summary>
        public void HoldBill(int seconds)
        {
            ThreadPool.QueueUserWorkItem(o => HoldBillInternal(seconds));
        }

        /// <summary>
        /// Runs the hold loop. The deadline is now plus seconds minus 10, never negative. HoldBill
        /// is re-sent every 8 seconds until a bill handler sets holdBillEvent or the deadline
        /// passes. Example: 30 seconds gives a 20-second deadline and hold commands at 0, 8 and 16
        /// seconds.
        /// </summary>
        private void HoldBillInternal(int seconds)
        {
            billReturnTime = DateTime.Now.AddSeconds(Math.Max(seconds - 10, 0));
            // If a loop is already running, this call has only moved its deadline, and it leaves.
            if (!holdBillEvent.WaitOne(0))
            {
                return;
            }
            try
            {
                holdBillEvent.Reset();
                do
                {
                    Validator.HoldBill();
                } while (!holdBillEvent.WaitOne(8000) && billReturnTime > DateTime.Now);
                billReturnTime = DateTime.MinValue;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                // Set in every case so a later HoldBill call can start a new loop.
                holdBillEvent.Set();
            }
        }

        /// <summary>
        /// Uses int.MaxValue seconds, which puts the deadline about 68 years ahead. The loop then
        /// ends only when a bill handler sets the event or HoldBill throws.
        /// </summary>
        public void HoldBillInfinite()
        {
            ThreadPool.QueueUserWorkItem(o => HoldBillInternal(int.MaxValue));
        }

        /// <summary>
        /// Logs the new state and raises StateChanged, which mirrors the state into
        /// PaymentProcessing.
        /// </summary>
        public void SetState(PrState prState)
        {
            state = prState;
            Logger.InfoFormat("Состояние модуля: {0}", prState);
            InvokeStateChanged();
        }

        /// <summary>
        /// True only when the current service is the last in the list and is paid.
        /// </summary>
        private bool IsPaymentAllowed
        {
            get
            {
                if (CurrentItem == ClientServiceManager.LastItem && CurrentItem.IsPaid)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds as much of the given money to the service as it can take and returns the rest. The
        /// service counts as paid once its pay sum reaches PayMin (0 when unset) and, if the
        /// customer entered an amount, once the cash reaches UserMoneyCash. Example:
        /// MaxPossibleCash 60 and 100 given adds 60 and returns 40.
        /// </summary>
        private decimal ProcessMoneyInput(IClientService service, decimal trifleMoney)
        {
            decimal accepted = Math.Min(service.MaxPossibleCash, trifleMoney);
            decimal rest = trifleMoney - accepted;
            service.TotalCashSum += accepted;
            if (service.TotalPaySum >= service.Service.Service.PayMin.GetValueOrDefault(decimal.Zero))
            {
                service.IsPaid = !service.UserMoneyInput.HasValue || service.TotalCashSum >= service.UserMoneyCash;
            }
            else
            {
                service.IsPaid = false;
            }
            // A service that took nothing and is still unpaid is marked paid with status 16 and a
            // description carrying the figures.
            if (accepted == decimal.Zero && !service.IsPaid)
            {
                Logger.ErrorFormat("Платеж №{0}, MaxPossibleCash = {1}, UserMoneyInput={2}, TotalCashSum = {3}, PayMin = {4} не удалось расчитать необходимую сумму средств для успешной оплаты. Помечаем платеж как оплачен...", service.PayId, service.MaxPossibleCash, service.UserMoneyInput, service.TotalCashSum, service.Service.Service.PayMin);
                service.StatusCodeId = 16;
                service.PayDesc = string.Format("MaxPossibleCash = {0}, UserMoneyInput={1}, TotalCashSum = {2}, PayMin = {3} не удалось расчитать необходимую сумму средств для успешной оплаты.", service.MaxPossibleCash, service.UserMoneyInput, service.TotalCashSum, service.Service.Service.PayMin);
                service.IsPaid = true;
            }
            return rest;
        }

        /// <summary>
        /// Each On... raiser below fires one public event with this instance as sender. The
        /// null-conditional invoke makes it do nothing when nobody has subscribed.
        /// </summary>
        private void OnStateIdle()
        {
            StateIdle?.Invoke(this, EventArgs.Empty);
        }

        private void OnStateError()
        {
            StateError?.Invoke(this, EventArgs.Empty);
        }

        private void OnServiceUnavailable()
        {
            ServiceUnavailable?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentStarted(PaymentInfo payInfo)
        {
            PaymentStarted?.Invoke(this, new PaymentEventArgs(payInfo));
        }

        private void OnPaymentAllowed()
        {
            PaymentAllowed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentProhibited()
        {
            PaymentProhibited?.Invoke(this, EventArgs.Empty);
        }

        private void OnBillAccepted(PaymentInfo payInfo)
        {
            BillAccepted?.Invoke(this, new PaymentEventArgs(payInfo));
        }

        private void OnPaymentOkClosed()
        {
            PaymentOkClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentCancelClosed()
        {
            PaymentCancelClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnValidatorIdle()
        {
            ValidatorIdle?.Invoke(this, EventArgs.Empty);
        }

        private void OnValidatorBusy()
        {
            ValidatorBusy?.Invoke(this, EventArgs.Empty);
        }

        private void OnFirstBillIncorrect(int nominal)
        {
            FirstBillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
        }

        private void OnBillIncorrect(int nominal)
        {
            BillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
        }

        private void OnPaymentAmountExceeded(decimal amount)
        {
            PaymentAmountExceeded?.Invoke(this, new AmountEventArgs(amount));
        }

        private void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentAmountLess(decimal amount)
        {
            PaymentAmountLess?.Invoke(this, new AmountEventArgs(amount));
        }

        private void OnAllPaymentAmountMoreAllMaxPay(decimal amount)
        {
            AllPaymentAmountMoreAllMaxPay?.Invoke(this, new AmountEventArgs(amount));
        }

        private void OnNeedAdditionalService()
        {
            NeedAdditionalService?.Invoke(this, EventArgs.Empty);
        }

        private void OnMessageShow(int uid)
        {
            MessageShow?.Invoke(this, new MessageEventArgs(uid));
        }

        private void InvokeStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps PaymentProcessing.PaymentReceiverState in step with the module state after every
        /// SetState.
        /// </summary>
        private void PaymentsReceiverStateChanged(object sender, EventArgs e)
        {
            PaymentProcessing.PaymentReceiverState = State;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores a payment notification through the payment context. Only a NullReferenceException
        /// is turned into false; other exceptions reach the caller.
        /// </summary>
        public bool SendPaymentNotification(PaymentNotification paymentNotification)
        {
            try
            {
                Logger.Info(string.Format("Отправка Notification о платеже {0}; MultiService = {1}", paymentNotification.PayId, ClientServiceContext.IsMultiService));
                PaymentContextManager.CreatePaymentNotification(paymentNotification);
                return true;
            }
            catch (NullReferenceException ex)
            {
                Logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Maps a printer's new state onto the PRINTER flag and the event log. Ready always clears
        /// the flag. Unknown and NotReady raise it unless work without printer is allowed. NotReady
        /// also logs one event for each cause it can see: open cover, paper end and each set error
        /// bit.
        /// </summary>
        private void PrinterOnStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
            {
                return;
            }
            switch (printer.PrinterState)
            {
                case PrinterState.PrinterStateIndefinite:
                    Logger.Info("Состояние принтер не определено");
                    if (!WorkWithoutPrinter)
                    {
                        SetErrorType(PR_ERROR_TYPE.PRINTER, true);
                    }
                    EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterNotFound, null);
                    return;
                case PrinterState.PrinterStateOnline:
                    Logger.Info("Принтер готов к печати");
                    SetErrorType(PR_ERROR_TYPE.PRINTER, false);
                    EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterOnline, null);
                    return;
                case PrinterState.PrinterStateOffline:
                    Logger.Info("Принтер не готов к печати");
                    if (!WorkWithoutPrinter)
                    {
                        SetErrorType(PR_ERROR_TYPE.PRINTER, true);
                    }
                    if (printer.CoverState == CoverState.CoverStateOpen)
                    {
                        EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterCoverOpen, null);
                    }
                    if ((printer.PaperSensorState & PaperSensorState.PaperSensorStatePaperOut) > 0)
                    {
                        EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterPaperOut, null);
                    }
                    if (printer.ErrorType != PrinterErrorType.ErrorTypeIndefinite)
                    {
                        if ((printer.ErrorType & PrinterErrorType.ErrorTypeAutoCutter) > 0)
                        {
                            EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterCutterError, null);
                        }
                        if ((printer.ErrorType & PrinterErrorType.Mechanical) > 0)
                        {
                            EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterMechanicalError, null);
                        }
                        if ((printer.ErrorType & PrinterErrorType.ErrorTypeUnrecoverable) > 0)
                        {
                            EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterUnrecoverableError, null);
                        }
                        if ((printer.ErrorType & PrinterErrorType.ErrorTypeAutoRecovery) > 0)
                        {
                            EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterAutoRecoveryError, null);
                        }
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Only logs the paper sensor bits; it does not touch the error flags.
        /// </summary>
        private void PrinterOnPaperSensorStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
            {
                return;
            }
            if ((printer.PaperSensorState & PaperSensorState.PaperSensorStatePaperInPresenter) > 0)
            {
                Logger.Info("Бумага в презентере");
            }
            if ((printer.PaperSensorState & PaperSensorState.PaperSensorStatePaperOut) > 0)
            {
                Logger.Info("Закончилась бумага");
            }
            if ((printer.PaperSensorState & PaperSensorState.PaperSensorStatePaperNearEnd) > 0)
            {
                Logger.Info("Заканчивается бумага");
            }
        }

        private void PrinterOnPaperFeed(object sender, EventArgs e)
        {
            Logger.Info("Подача бумаги");
        }

        /// <summary>
        /// Logs the printer error type as a two-digit hex byte with its description and records it
        /// in the event log. It raises PRINTER unless work without printer is allowed.
        /// </summary>
        private void PrinterOnError(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
            {
                return;
            }
            Logger.InfoFormat("Ошибка принтера. Тип ошибки: 0x{0:X2} ({1})", Convert.ToByte(printer.ErrorType), printer.ErrorTypeDescription);
            EventManager.AddToEventLog(EventSource.Printer, EventCode.PrinterSoftwareError, printer.ErrorTypeDescription);
            if (!WorkWithoutPrinter)
            {
                SetErrorType(PR_ERROR_TYPE.PRINTER, true);
            }
        }

        /// <summary>
        /// Only logs. Cover states other than opened and closed produce no log line.
        /// </summary>
        private void PrinterOnCoverStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
            {
                return;
            }
            CoverState coverState = printer.CoverState;
            if (coverState != CoverState.CoverStateClose)
            {
                if (coverState == CoverState.CoverStateOpen)
                {
                    Logger.Info("Крышка принтера открыта");
                }
            }
            else
            {
                Logger.Info("Крышка принтера закрыта");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value really changes. Escrow sets it to each
        /// checked bill's denomination, and ClearAllImportantVars resets it to null.
        /// </summary>
        public decimal? CurrentDenomination
        {
            get { return currentDenomination; }
            private set
            {
                if (currentDenomination != value)
                {
                    currentDenomination = value;
                    OnPropertyChanged("CurrentDenomination");
                }
            }
        }

        /// <summary>
        /// Cassette capacity from the kiosk properties, or 1000 when the property is empty. A
        /// non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private int CasetteCapacity
        {
            get
            {
                string capacity = KioskData.GetKioskProperty(KioskPropertyKeys.CasetteCapacity);
                if (!string.IsNullOrEmpty(capacity))
                {
                    return Convert.ToInt32(capacity);
                }
                return 1000;
            }
        }

        protected IDBKioskData KioskData
        {
            get { return kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>()); }
        }

        protected IUIManager UIManager
        {
            get { return uiManager ?? (uiManager = DependencyManager.Resolve<IUIManager>()); }
        }

        public int? UnsuccessfulTries { get; set; }

        public IDBBillsManager BillsManager
        {
            get { return billsManager ?? (billsManager = DependencyManager.Resolve<IDBBillsManager>()); }
        }

        /// <summary>
        /// Set when a cassette is removed while one is open in the database, and cleared when the
        /// validator next initializes.
        /// </summary>
        public bool IsCassettedRemoved
        {
            get { return isCassetteRemoved; }
            set
            {
                isCassetteRemoved = value;
                OnPropertyChanged("IsCassettedRemoved");
            }
        }

        /// <summary>
        /// Exposes the stacking handle so callers can wait until a bill in progress has been
        /// applied.
        /// </summary>
        public WaitHandle BillStackingHandle
        {
            get { return billStackingAllowEvent; }
        }

        /// <summary>
        /// Tests the handle without blocking. Unsignalled means a bill is between stacking and the
        /// end of OnBillStacked.
        /// </summary>
        public bool IsBillStackingInProgress
        {
            get { return !billStackingAllowEvent.WaitOne(0); }
        }

        /// <summary>
        /// Opens a new cassette record with the configured capacity when none is open and the
        /// terminal id is known; otherwise nothing happens.
        /// </summary>
        public void TryInstallNewCassette()
        {
            long cassetteId = PaymentContextManager.LastOpenCassetteId;
            if (cassetteId == 0L && TerminalId > 0)
            {
                cassetteId = PaymentContextManager.OpenCassette(CasetteCapacity, TerminalId);
                Logger.InfoFormat("Новая кассета #{0} установлена", cassetteId);
            }
        }

        /// <summary>
        /// Runs when the validator reports initializing. It makes sure a cassette record is open,
        /// logs whether a removed cassette came back, and clears the VALIDATOR flag. This is the
        /// only place in the class that clears that flag.
        /// </summary>
        private void OnValidatorInitializing(object sender, EventArgs e)
        {
            Logger.Info("Инициализация устройства");
            if (TerminalId > 0)
            {
                long cassetteId = PaymentContextManager.LastOpenCassetteId;
                if (cassetteId == 0L)
                {
                    cassetteId = PaymentContextManager.OpenCassette(CasetteCapacity, TerminalId);
                    Logger.InfoFormat("Новая кассета #{0} установлена", cassetteId);
                }
                else if (IsCassettedRemoved)
                {
                    Logger.InfoFormat("Предыдущая кассета #{0} установлена", cassetteId);
                }
                if (IsCassettedRemoved)
                {
                    Logger.Info("Стекер купюроприймача не знятий!");
                    IsCassettedRemoved = false;
                }
            }
            SetErrorType(PR_ERROR_TYPE.VALIDATOR, false);
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorOnline, null);
            Logger.Info("Инициализация устройства окончена");
        }

        /// <summary>
        /// Every idle report also opens a cassette record if none is open, before raising
        /// ValidatorIdle.
        /// </summary>
        private void OnValidatorIdle(object sender, EventArgs e)
        {
            Logger.Info("Режим ожидания");
            TryInstallNewCassette();
            OnValidatorIdle();
        }

        private void OnValidatorAcceptingBill(object sender, EventArgs e)
        {
            Logger.Info("Купюра принята и проверяется");
            OnValidatorBusy();
        }

        /// <summary>
        /// Decides whether a bill waiting in escrow is stacked or returned. Checks run in this
        /// order: allowed denomination, valid service, Receiving state, currency, the 1-unit bill
        /// setting, the first-bill minimum, the service maximum, then the capacity of all services.
        /// The first failing check returns the bill and ends the handler.
        /// </summary>
        private void OnValidatorEscrowBill(object sender, EscrowBillEventArgs e)
        {
            lock (BillLocker)
            {
                Logger.InfoFormat("Купюра номиналом {0} прошла проверку. Валюта: {1}", e.Denomination, e.ValidatorCurrency);
                OnValidatorBusy();
                // With the service menu open or no terminal id, the handler neither stacks nor
                // returns the bill.
                if (!serviceMenuActive & TerminalId > 0)
                {
                    try
                    {
                        CurrentDenomination = e.Denomination;
                        int denomination = Convert.ToInt32(e.Denomination);
                        if (BillsManager != null && !BillsManager.CanAcceptBill(denomination))
                        {
                            Logger.InfoFormat("Прием купюр номиналом {0} запрещен", denomination);
                            Validator.ReturnBill();
                            OnBillIncorrect(denomination);
                            return;
                        }
                        if (!CurrentItem.IsValid)
                        {
                            Logger.Info("Купюра не будет принята, так как сервис не прошел валидацию");
                            Validator.ReturnBill();
                            return;
                        }
                        if (state != PrState.Receiving)
                        {
                            Logger.Info("Модуль не готов к приему купюр. Купюра будет возвращена");
                            Validator.ReturnBill();
                            return;
                        }
                        // The validator currency code must equal the service's CurrencyID.
                        if (Convert.ToInt32(e.ValidatorCurrency) != CurrentItem.Service.Service.Currency.CurrencyID)
                        {
                            Logger.Info("Валюта не совпадает. Купюра будет возвращена");
                            Validator.ReturnBill();
                            return;
                        }
                        // A bill of denomination 1 is accepted only when Allow1UAH is set;
                        // otherwise it is returned and a message is shown.
                        if (Convert.ToInt32(e.Denomination) == 1 && !Settings.ValidatorSettings.Allow1UAH)
                        {
                            Logger.InfoFormat("Прием купюр номиналом 1 грн запрещен");
                            Validator.ReturnBill();
                            OnMessageShow(1617);
                            return;
                        }
                        // The first-bill minimum applies only while the current service has no pay
                        // id, that is, to its first bill. Example: FirstBill 50 and a 20 bill
                        // return the bill and raise FirstBillIncorrect with 50.
                        if (CurrentItem.PayId == 0L)
                        {
                            if (CurrentItem.Service.Service.FirstBill.HasValue)
                            {
                                if (Convert.ToInt32(e.Denomination) < CurrentItem.Service.Service.FirstBill.Value)
                                {
                                    Logger.InfoFormat("Номинал первой купюры должен быть не менее {0}. Купюра будет возвращена", CurrentItem.Service.Service.FirstBill.Value);
                                    Validator.ReturnBill();
                                    OnFirstBillIncorrect(CurrentItem.Service.Service.FirstBill.Value);
                                    return;
                                }
                            }
                        }
                        // Tentative totals with this bill included: commission is computed from
                        // the new cash sum and subtracted. Example: cash 90, bill 20 and
                        // commission 5 give a pay sum of 105, which a PayMax of 100 rejects.
                        decimal cashSum = CurrentItem.TotalCashSum + e.Denomination;
                        decimal commission = CurrentItem.CommissionByPaySum(cashSum);
                        decimal paySum = cashSum - commission;
                        if (CurrentItem.Service.Service.PayMax.HasValue)
                        {
                            if (!CurrentItem.UserMoneyInput.HasValue)
                            {
                                if (paySum > CurrentItem.Service.Service.PayMax.Value)
                                {
                                    Logger.Info("Сумма к оплате превысила максимально допустимую. Купюра будет возвращена");
                                    Validator.ReturnBill();
                                    OnPaymentAmountExceeded(CurrentItem.Service.Service.PayMax.Value);
                                    return;
                                }
                                // A bill that makes the pay sum exactly PayMax is stacked at once,
                                // skipping the all-services capacity check below.
                                if (paySum == CurrentItem.Service.Service.PayMax.Value)
                                {
                                    Validator.StackBill();
                                    return;
                                }
                            }
                        }
                        // False means the check has already returned the bill or asked for another
                        // service, so nothing more is done here.
                        if (!ValidatorOnAllContainService(e.Denomination))
                        {
                            return;
                        }
                        Validator.StackBill();
                    }
                    catch (ValidatorException ex)
                    {
                        // A validator error while stacking or returning raises the VALIDATOR flag,
                        // which in Receiving queues an error close.
                        Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                        SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                        EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorSoftwareError, null);
                    }
                }
            }
        }

        /// <summary>
        /// The bill is now going into the cassette. The hold loop is stopped and the stacking
        /// handle reset, so closing waits until OnBillStacked has applied the bill.
        /// </summary>
        private void ValidatorOnStackingBill(object sender, EventArgs e)
        {
            holdBillEvent.Set();
            billStackingAllowEvent.Reset();
            Logger.Info("Купюра будет уложена в кассету");
        }

        /// <summary>
        /// Checks whether a bill fits into what all services together can still take. Example: a
        /// 200 bill with MaxPossibleCash 150 gives an excess of 50. If no service is a delivery
        /// service without a customer amount and without a fixed price, NeedAdditionalService is
        /// raised and the bill is neither stacked nor returned here. Otherwise the bill is returned
        /// and the excess reported. Any exception counts as no.
        /// </summary>
        private bool ValidatorOnAllContainService(ulong denomination)
        {
            try
            {
                decimal maxPossibleCash = ClientServiceManager.MaxPossibleCash;
                decimal excess = denomination - maxPossibleCash;
                if (excess <= decimal.Zero)
                {
                    return true;
                }
                if (!ClientServiceManager.ClientServices.Any(service => service.IsDelivery && !service.UserMoneyInput.HasValue && !service.IsFixedPrice))
                {
                    OnNeedAdditionalService();
                    return false;
                }
                Logger.InfoFormat("Сумма к оплате превысила максимально допустимую суму на {0} грн. Купюра будет возвращена", excess);
                Validator.ReturnBill();
                OnAllPaymentAmountMoreAllMaxPay(excess);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// After a bill is fully absorbed, reports the total minimum cash still needed by all
        /// services, rounded up to a whole unit. Example: 12.30 still needed raises
        /// PaymentAmountLess with 13; zero raises nothing.
        /// </summary>
        private void ValidatorOnMinPay()
        {
            try
            {
                decimal minRequired = Math.Ceiling(ClientServiceManager.ClientServices.Sum(variable => variable.MinRequiredCash));
                if (minRequired != decimal.Zero)
                {
                    OnPaymentAmountLess(minRequired);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Applies a stacked bill to the services under BillLocker. It repeatedly picks the first
        /// service that can still take money, opens that payment if needed, adds what the service
        /// can take and carries the rest to the next pass. Each pass raises BillAccepted and then
        /// PaymentAllowed or PaymentProhibited. The finally block sets the stacking handle again
        /// even on failure.
        /// </summary>
        private void OnBillStacked(object sender, BillStackedEventArgs e)
        {
            // [OnBackgroundThread] has no weaver in this build, so the bill is applied on a worker
            // thread here. The validator's later BillStacked handlers (the payment page disables
            // the validator until BillStackingComplete) then run first, as they do with the aspect.
            Task.Run(() => ApplyStackedBill(sender, e));
        }

        [OnBackgroundThread]
        private void ApplyStackedBill(object sender, BillStackedEventArgs e)
        {
            lock (BillLocker)
            {
                try
                {
                    // Keeps the handle unsignalled for the whole distribution; the finally block
                    // sets it.
                    billStackingAllowEvent.Reset();
                    int denomination = Convert.ToInt32(e.Denomination);
                    bool fake = e.Fake;
                    decimal rest = denomination;
                    bool moveToNext = false;
                    if (fake)
                    {
                        Logger.InfoFormat("Купюра номиналом {0} уложена в кассету. Валюта: {1}. Купюра фальшивая", denomination, e.ValidatorCurrency);
                    }
                    else
                    {
                        Logger.InfoFormat("Купюра номиналом {0} уложена в кассету. Валюта: {1}", e.Denomination, e.ValidatorCurrency);
                    }
                    // With the service menu open or no terminal id, the bill is logged but applied
                    // to no payment, and BillStackingComplete is not raised.
                    if (!serviceMenuActive && TerminalId > 0)
                    {
                        // Loops while money is left or while the next service must be opened with
                        // nothing left. The non-short-circuit | evaluates both sides each time.
                        while (rest != decimal.Zero | moveToNext)
                        {
                            moveToNext = false;
                            // Selects the first service that is not both paid and bound to a
                            // customer-entered amount, so services without such an amount keep
                            // being selected after they are paid. If every service is skipped,
                            // CurrentIndex stays where it was.
                            foreach (IClientService service in ClientServiceManager.ClientServices)
                            {
                                if (service.IsPaid && service.UserMoneyInput.HasValue)
                                {
                                    continue;
                                }
                                ClientServiceManager.CurrentIndex = ClientServiceManager.ClientServices.IndexOf(service);
                                break;
                            }
                            IClientService current = CurrentItem;
                            if (current == null)
                            {
                                Logger.FatalFormat("В списке платежей (количество = {0}) не удалось найти неоплаченый. ", ClientServiceManager.ClientServices.Count);
                                return;
                            }
                            if (current.ServiceId == 0)
                            {
                                Logger.FatalFormat("Не выбран сервис. Купюра принята, но не добавлена на платеж. Текущий сервис: {0} ({1})", current, ClientServiceManager.IsDefaultState);
                            }
                            // First money for this service. The amount is applied before the pay
                            // id is assigned, then the payment row is opened with the session's
                            // parent id. On the first pass only, the bill is also recorded with
                            // the new totals.
                            if (current.PayId == 0L)
                            {
                                Logger.DebugFormat("Создание платежа...");
                                current.PayOpenTime = DateTime.UtcNow;
                                rest = ProcessMoneyInput(current, rest);
                                if (current.KioskLockId == 0L)
                                {
                                    current.PayId = DispatcherCommon.GetUniqueId(TerminalId, true);
                                }
                                else
                                {
                                    Logger.Info("Для формирования номера платежа используется блокировка");
                                    current.PayId = current.KioskLockId;
                                    PaymentContextManager.MarkKioskLockAsSent(current.KioskLockId);
                                }
                                try
                                {
                                    transaction = PaymentContextManager.OpenPayment(current, parentPayId, transaction);
                                    Logger.InfoFormat("Платеж #{0} открыт", current.PayId);
                                    // denomination is zeroed at the end of each pass, so only the
                                    // first pass records the bill. Later passes change totals in
                                    // memory and may open payments, but they add no bill row.
                                    if (denomination != 0)
                                    {
                                        PaymentContextManager.AddPaymentBill(transaction, current.PayId, parentPayId, denomination, current.TotalCashSum, current.TotalPaySum, current.TotalCommSum, UnsuccessfulTries, fake);
                                    }
                                    if (transaction != null)
                                    {
                                        transaction.Commit();
                                        transaction = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex.Message);
                                    transaction?.Rollback();
                                    throw new Exception(ex.Message);
                                }
                                // The first payment opened in the receive becomes the parent of
                                // all later ones until the receive closes.
                                if (!parentPayId.HasValue)
                                {
                                    Logger.InfoFormat("Устанавливаем Parent ID {0}", current.PayId);
                                    parentPayId = current.PayId;
                                }
                            }
                            else
                            {
                                Logger.InfoFormat("Продолжаем добавлять деньги на платеж {0} с Parent ID #{1}", current.PayId, parentPayId);
                                rest = ProcessMoneyInput(current, rest);
                                try
                                {
                                    if (denomination != 0)
                                    {
                                        // The transaction returned by AddPaymentBill replaces the
                                        // shared one and is committed right away.
                                        transaction = PaymentContextManager.AddPaymentBill(transaction, current.PayId, parentPayId, denomination, current.TotalCashSum, current.TotalPaySum, current.TotalCommSum, UnsuccessfulTries, fake);
                                    }
                                    if (transaction != null)
                                    {
                                        transaction.Commit();
                                        transaction = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex.Message);
                                    transaction?.Rollback();
                                    throw new Exception(ex.Message);
                                }
                                Logger.DebugFormat("PayId: {0}, parent: {1}, denomanation: {2}, cash: {3}, pay: {4}, comm: {5}", current.PayId, parentPayId, denomination, current.TotalCashSum, current.TotalPaySum, current.TotalCommSum);
                                Logger.InfoFormat("Добавили деньги на платеж {0} с Parent ID {1}", current.PayId, parentPayId);
                            }
                            Logger.InfoFormat("Всего получено: {0}. Комиссия: {1}. К оплате: {2}", current.TotalCashSum.ToString("n2"), current.TotalCommSum.ToString("n2"), current.TotalPaySum.ToString("n2"));
                            // When the current service is now paid and is not the last, the next
                            // service is examined. If it is unpaid, fixed-price and has a customer
                            // amount of exactly 0, another pass runs even with no money left, so
                            // that service gets its payment opened.
                            if (current.IsPaid && current != ClientServiceManager.LastItem)
                            {
                                // Math.Min keeps the index inside the list.
                                int nextIndex = Math.Min(ClientServiceManager.CurrentIndex + 1, ClientServiceManager.ClientServices.Count - 1);
                                IClientService next = ClientServiceManager.ClientServices[nextIndex];
                                moveToNext = !next.IsPaid && next.IsFixedPrice && next.UserMoneyInput == decimal.Zero;
                            }
                            OnBillAccepted(current.PayInfo);
                            if (IsPaymentAllowed)
                            {
                                OnPaymentAllowed();
                            }
                            else
                            {
                                OnPaymentProhibited();
                            }
                            denomination = 0;
                        }
                        // The remaining minimum is reported only when the whole bill was absorbed.
                        if (rest == decimal.Zero)
                        {
                            ValidatorOnMinPay();
                        }
                        OnBillStackingComplete();
                    }
                }
                finally
                {
                    billStackingAllowEvent.Set();
                    // The reject count was stored with this bill's row and is cleared after each
                    // stacked bill.
                    UnsuccessfulTries = null;
                }
            }
        }

        private void ValidatorOnReturningBill(object sender, EventArgs e)
        {
            // Stops the hold loop because the bill is being returned.
            holdBillEvent.Set();
            Logger.Info("Купюра будет возвращена");
        }

        private void ValidatorOnRejectingBill(object sender, RejectingBillEventArgs e)
        {
            // Counts rejected insertions since the last stacked bill; the count goes into the next
            // bill row. The statistic is recorded with a value of one per reject.
            UnsuccessfulTries = (UnsuccessfulTries ?? 0) + 1;
            Logger.InfoFormat("Купюра возвращается. Код ошибки: 0x{0:X2} ({1})", Convert.ToByte(e.ValidatorRejectCode), Validator.GetRejectCodeDescr(e.ValidatorRejectCode));
            SaveStatistic(StatisticTypes.BillRejected, 2, decimal.One);
        }

        /// <summary>
        /// Stops the hold loop and counts the return under the bill's denomination.
        /// </summary>
        private void ValidatorOnBillReturned(object sender, BillReturnedEventArgs e)
        {
            holdBillEvent.Set();
            Logger.InfoFormat("Купюра номиналом {0} возвращена. Валюта: {1}", e.Denomination, e.ValidatorCurrency);
            SaveStatistic(StatisticTypes.BillReturned, (int)e.Denomination, decimal.One);
        }

        private void ValidatorOnHoldingBill(object sender, EventArgs e)
        {
            Logger.Info("Купюра задержана на 10 сек");
        }

        private void ValidatorOnCheated(object sender, EventArgs e)
        {
            Logger.Info("Попытка жульничества");
        }

        private void ValidatorOnDisabled(object sender, EventArgs e)
        {
            Logger.Info("Устройство заблокировано");
        }

        /// <summary>
        /// Logs where a bill was left at power up, with both notes appended when both apply. It
        /// then resets and disables the validator and records its part and serial numbers again as
        /// a kiosk device.
        /// </summary>
        private void ValidatorOnPowerUp(object sender, PowerUpEventArgs e)
        {
            string message = "Питание восстановлено. ";
            if (e.BillInStacker)
            {
                message += "Купюра в кассете";
            }
            if (e.BillInValidator)
            {
                message += "Купюра в механизме купюроприемника";
            }
            Logger.Info(message);
            string eventText = string.Empty;
            if (e.BillInStacker)
            {
                eventText += "Bill in stacker";
            }
            if (e.BillInValidator)
            {
                eventText += "Bill in validator";
            }
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorPowerUp, eventText);
            try
            {
                Validator.Reset();
                Validator.Disable();
                string partNumber = Validator.PartNumber;
                string serialNumber = Validator.SerialNumber;
                Logger.InfoFormat("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}", Validator.PartNumber, Validator.SerialNumber, Validator.PortName);
                DependencyManager.Resolve<IDBKioskDeviceManager>().AddToKioskDevices(DeviceType.Validator, partNumber, serialNumber, string.Empty);
            }
            catch (ValidatorException ex)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorSoftwareError, null);
            }
        }

        private void ValidatorOnPause(object sender, EventArgs e)
        {
            Logger.Info("Пауза в работе");
        }

        /// <summary>
        /// Logs the failure code as two hex digits with its description, raises VALIDATOR and
        /// stores the same text as the event detail.
        /// </summary>
        private void ValidatorOnFailure(object sender, FailureEventArgs e)
        {
            Logger.InfoFormat("Код ошибки: 0x{0:X2} ({1})", Convert.ToByte(e.ValidatorFailureCode), Validator.GetFailureCodeDescr(e.ValidatorFailureCode));
            SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorFailure, string.Format("0x{0:X2}.{1}", Convert.ToByte(e.ValidatorFailureCode), Validator.GetFailureCodeDescr(e.ValidatorFailureCode)));
        }

        /// <summary>
        /// Removing the cassette always raises VALIDATOR. When a cassette is open in the database
        /// it is marked removed, and if that cassette holds bills, payment taking is also blocked
        /// with its id in the event.
        /// </summary>
        private void ValidatorOnCassetteRemoved(object sender, EventArgs e)
        {
            Logger.Info("Кассета снята");
            Cassette cassette = PaymentContextManager.LastOpenCassette;
            string eventText = null;
            if (cassette != null)
            {
                IsCassettedRemoved = true;
                if (cassette.BillsInfos.Count > 0)
                {
                    SetErrorType(PR_ERROR_TYPE.BLOCKED, true);
                    eventText = cassette.CassetteID.ToString();
                }
            }
            SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorCassetteRemoved, eventText);
        }

        /// <summary>
        /// A full cassette raises VALIDATOR, which stays set until the validator reports
        /// initializing again.
        /// </summary>
        private void ValidatorOnCassetteFull(object sender, EventArgs e)
        {
            Logger.Info("Кассета заполнена");
            SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorCassetteFull, null);
        }

        /// <summary>
        /// Only logs the busy time and records it as the event detail.
        /// </summary>
        private void ValidatorOnBusy(object sender, BusyEventArgs e)
        {
            Logger.InfoFormat("Устройство занято и будет готово через {0} мс", e.MilliSec);
            EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorBusy, string.Format("{0} мс", e.MilliSec));
        }

        /// <summary>
        /// Any jam raises VALIDATOR. The event flags tell where the bill is stuck, and both places
        /// can be logged for one event.
        /// </summary>
        private void ValidatorOnBillJammed(object sender, BillJammedEventArgs e)
        {
            SetErrorType(PR_ERROR_TYPE.VALIDATOR, true);
            if (e.InValidator)
            {
                Logger.Info("Купюра зажевана в механизме купюроприемника");
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorBillJammedInValidator, null);
            }
            if (e.InCassette)
            {
                Logger.Info("Купюра зажевана в кассете");
                EventManager.AddToEventLog(EventSource.Validator, EventCode.ValidatorBillJammedInCassette, null);
            }
        }

        private void OnBillStackingComplete()
        {
            BillStackingComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises or clears each external flag according to whether its source currently allows
        /// payments. Each call goes through SetErrorType and its events.
        /// </summary>
        private void UpdatePaymentNotifierData()
        {
            if (ConnectionManager != null)
            {
                SetErrorType(PR_ERROR_TYPE.CONNECTION, !ConnectionManager.ReceivePaymentsEnabled);
            }
            if (RemoteController != null)
            {
                SetErrorType(PR_ERROR_TYPE.BLOCKED, !RemoteController.ReceivePaymentsEnabled);
            }
            if (paymentsSender != null)
            {
                SetErrorType(PR_ERROR_TYPE.PAYMENTS_SENDER, !paymentsSender.ReceivePaymentsEnabled);
            }
        }

        /// <summary>
        /// Clears the flag that belongs to the sender's type; a sender of any other type is
        /// ignored.
        /// </summary>
        private void OnEnableReceivePayments(object sender, EventArgs e)
        {
            if (sender is IConnectionManager)
            {
                SetErrorType(PR_ERROR_TYPE.CONNECTION, false);
                return;
            }
            if (sender is IRemoteController)
            {
                SetErrorType(PR_ERROR_TYPE.BLOCKED, false);
                return;
            }
            if (sender is IPaymentsSender)
            {
                SetErrorType(PR_ERROR_TYPE.PAYMENTS_SENDER, false);
            }
        }

        /// <summary>
        /// Raises the flag that belongs to the sender's type. The database manager maps to
        /// PAYMENTS_SENDER, and a sender of any other type is ignored.
        /// </summary>
        private void OnDisableReceivePayments(object sender, EventArgs e)
        {
            if (sender is IConnectionManager)
            {
                Logger.Warn("Продолжительное отсутствие сетевого соединения");
                SetErrorType(PR_ERROR_TYPE.CONNECTION, true);
                return;
            }
            if (sender is IRemoteController)
            {
                Logger.Warn("Количество неудачных попыток подключений к серверу превысило максимально допустимое значение");
                SetErrorType(PR_ERROR_TYPE.BLOCKED, true);
                return;
            }
            if (sender is IPaymentsSender)
            {
                Logger.Warn("Количество неотправленных платежей превысило максимально допустимое значение");
                SetErrorType(PR_ERROR_TYPE.PAYMENTS_SENDER, true);
                return;
            }
            if (sender is IDBManager)
            {
                Logger.Warn("База данных повреждена");
                SetErrorType(PR_ERROR_TYPE.PAYMENTS_SENDER, true);
            }
        }
    }
}
