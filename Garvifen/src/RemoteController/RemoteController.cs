/*
 * Keeps the kiosk in contact with the server from two background threads and turns server
 * instructions into local changes. Initialize starts a controller thread. About once a second
 * while connected, it reports the software version, synchronizes the clock and, on its schedule,
 * sends a status report. The answer says whether payments are allowed and how many commands are
 * queued. The thread then fetches and runs those commands one at a time, or, when none are queued,
 * runs the data refreshes the local database still lacks. A second status-sender thread sends the
 * same report every ping interval, but only while a command is running, because it blocks on an
 * event that is set for the duration of each command. Both threads share the retry dates, the
 * failure counter, the saved balance and cell data and the current command, and events reach the
 * UI through the synchronization context captured at construction unless CallEventsAsync is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Deployment.Application;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.Network;
using Interfaces.Network.Loader;
using Interfaces.PaymentReceiver;
using log4net;
using NetFwTypeLib;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Map;
using Garvifen.Common.BusinessObjects.Printers;
using Garvifen.Common.BusinessObjects.Survey;
using Garvifen.Lj;
using Garvifen.Terminal.Modules;
using Garvifen.TerminalServer.UpdatesService;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Utilities.ExtensionHelpers;
using RemoteController.ExecuteQuery;
using WmiQuery = Utilities.WmiQuery;

namespace RemoteController
{
    using global::RemoteController.Info;
    using global::RemoteController.Model;

    using IUpdatesService = Garvifen.TerminalServer.UpdatesService.IUpdatesService;
    using System.Windows.Input;

    /// <summary>
    /// Модуль выполняющий роль обертки над алгоритмом подключения/обновления.
    /// </summary>
    internal class RemoteController : IRemoteController, IInitializable
    {
        #region Fields

        /// <summary>
        /// Earliest time the status-sender thread may send its next planned report.
        /// DoPlannedConnect moves it pingFrequency seconds ahead after each success, so a thread
        /// that wakes early skips the report instead of sending two close together.
        /// </summary>
        private DateTime _nextPlannedConnect = DateTime.Now;
        /// <summary>
        /// Gate for the status-sender thread, which blocks on this event every cycle. Planned
        /// reports therefore go out only while the event is set: ExecuteServerCommands and
        /// ExecuteRequiredCommand set it while a command runs and reset it afterwards. Uninitialize
        /// sets it so a thread waiting here can reach its shutdown check.
        /// </summary>
        private ManualResetEvent _pauseCommandExecutingEvent;
        /// <summary>
        /// Set only by Uninitialize. It ends the status-sender loop, whose wait on this event also
        /// serves as the sleep between reports.
        /// </summary>
        private ManualResetEvent _shutdownCommandExecutingEvent;
        /// <summary>
        /// When true, update and payment events are posted through asyncOperation to the captured
        /// synchronization context. When false, they are raised directly on the background thread
        /// that detected the change, so handlers must then cope with being called off the UI
        /// thread.
        /// </summary>
        private bool callEventsAsync = true;
        /// <summary>
        /// Created in the constructor, so it captures the SynchronizationContext current at that
        /// moment. Every Post runs its callback on that context, which is the WPF dispatcher when
        /// the controller is built on the UI thread.
        /// </summary>
        private readonly AsyncOperation asyncOperation;
        /// <summary>
        /// These delegates are bound once in the constructor and reused by every Post. Each one
        /// only forwards to the matching On... trigger below.
        /// </summary>
        private readonly SendOrPostCallback disableReceivePaymentsCallback;
        private readonly SendOrPostCallback enableReceivePaymentsCallback;
        private readonly SendOrPostCallback kioskPropertiesUpdatedCallback;
        private readonly SendOrPostCallback playListUpdatedCallback;
        private readonly SendOrPostCallback servicesUpdatedCallback;
        private readonly SendOrPostCallback buttonsInfoUpdatedCallback;
        private readonly SendOrPostCallback usersUpdatedCallback;
        private readonly SendOrPostCallback languagesUpdatedCallback;
        private readonly SendOrPostCallback statisticsTypesCallback;
        private readonly SendOrPostCallback serviceParamsCallback;

        /// <summary>
        /// Last verdict from the server on payment acceptance. It starts false, so payments stay
        /// disabled until a status report succeeds with AllowReceivePayments set. A null status
        /// result also clears it, in both the planned and the command report.
        /// </summary>
        private bool serverAllowReceivePayments;
        private bool isInitialized;
        /// <summary>
        /// Interval in seconds used both as the status-sender wait and as the spacing between
        /// command fetches. The 10 applies only before Initialize: ReadKioskProperties replaces it
        /// with the stored ping frequency or 600.
        /// </summary>
        private int pingFrequency = 10;
        private static readonly ILog Logger = LogManager.GetLogger("RemoteController");
        /// <summary>
        /// Текущая команда с сервера.
        /// </summary>
        private KioskCommand command;
        /// <summary>
        /// Source of the hardware snapshot sent with every status report. CurrentData is read anew
        /// each time a report is built, by either thread.
        /// </summary>
        private readonly ComputerInfo _computerInfo = new ComputerInfo();
        private Thread controllerThread;
        private Thread timeSynchronizerThread;
        private Thread statusSenderThread;
        /// <summary>
        /// Shutdown signal for the controller thread. The one-second loop wait, the 500 ms pauses
        /// between commands and the checks before each optional refresh all wait on it, so setting
        /// it stops the work after the step in progress.
        /// </summary>
        private ManualResetEvent controllerEvent;
        private IConnectionManager connectionManager;
        /// <summary>
        /// Static and therefore shared by every instance of the controller.
        /// UpdateKioskConfiguration also locks on it around one of its saves.
        /// </summary>
        private static SettingsManager settingsManager;
        private Settings setting;
        private IDBSettingsConfig settingDbConfig;
        private IMultimediaDownloader multimediaDownloader;
        private IDBCassetteManager cassetteManager;
        private IDBKioskData kioskData;
        /// <summary>
        /// Time of the last mouse press on the main window, sent as LastTouchDate in every status
        /// report. It stays DateTime.MinValue until the first press after Initialize.
        /// </summary>
        private DateTime _touchTime = DateTime.MinValue;
        /// <summary>
        /// Сохраненный баланс SIM-карты.
        /// </summary>
        private string _savedBalance = null;
        /// <summary>
        /// Сохраненная информация низкого уровня GSM-модуля.
        /// </summary>
        private string _savedCellData = null;
        /// <summary>
        /// Дата и время последнего обновления времени на терминале
        /// </summary>
        private DateTime _timeUpdateDate = DateTime.MinValue;
        /// <summary>
        /// Количество попыток подключения и последующего разрыва соединения.
        /// </summary>
        private int _abortiveAttemptsCount;
        /// <summary>
        /// Дата и время последнего соединения с сервером.
        /// </summary>
        private DateTime _nextConnectDate = DateTime.Now;
        /// <summary>
        /// Дата и время последнего получения списка команд от сервера.
        /// </summary>
        private DateTime _nextGetCommands = DateTime.Now;
        /// <summary>
        /// Дата и время последней синхронизации времени с сервером
        /// </summary>
        private DateTime _nextTimeSynchronize = DateTime.Now;
        /// <summary>
        /// Cleared only after the version has been sent without an error, so a failed attempt is
        /// repeated on the next controller tick. Once it succeeds, the version is not sent again
        /// during this run.
        /// </summary>
        private bool _needSendSoftwareVersion = true;
        /// <summary>
        /// These flags mark data that the controller thread fetches when the server has no commands
        /// queued. Their starting values come from the local row counts read at the top of
        /// RemoteControllerThread. Running the matching server command clears several of them so
        /// the same data is not fetched twice.
        /// </summary>
        private bool _needUpdateServicesInfo;
        private bool _needUpdateUsers;
        private bool _needUpdateKioskProperties;
        private bool _needUpdatePlayList;
        private bool _needUpdateAddressList;
        /// <summary>
        /// Starts true, so the statistics types are fetched on the first idle connect of every run,
        /// whatever the local database already holds.
        /// </summary>
        private bool _needUpdateStatistic = true;
        private bool _needUpdateDefLeng;
        private bool _needUpdateSurveys;
        private IDBTerminalDataProvider _dbTerminalDataProvider = null;
        
        #endregion

        #region Ctor

        /// <summary>
        /// Must run on the thread whose synchronization context should receive the posted events,
        /// because the AsyncOperation is created here. The callback fields are bound once, so each
        /// Post reuses the same delegate instance.
        /// </summary>
        internal RemoteController()
        {
            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
            this.enableReceivePaymentsCallback = this.EnableReceivePaymentsCallback;
            this.disableReceivePaymentsCallback = this.DisableReceivePaymentsCallback;
            this.kioskPropertiesUpdatedCallback = this.KioskPropertiesUpdatedCallback;
            this.playListUpdatedCallback = this.PlayListUpdatedCallback;
            this.servicesUpdatedCallback = this.ServicesUpdatedCallback;
            this.buttonsInfoUpdatedCallback = this.ButtonsInfoUpdatedCallback;
            this.usersUpdatedCallback = this.UsersUpdatedCallback;
            this.languagesUpdatedCallback = this.LanguagesUpdatedCallback;
            this.statisticsTypesCallback = this.StatisticsTypesCallback;
            this.serviceParamsCallback = this.ServiceParamsCallback;
        }

        #endregion

        /// <summary>
        /// Registers the AutoMapper map from the command model's printer settings to the
        /// business-object printer settings, once per process before any instance is used.
        /// MapToSettings depends on this map when a configuration command carries printers.
        /// </summary>
        static RemoteController()
        {
            AutoMapper.Mapper.Initialize(cfg => cfg.CreateMap<global::RemoteController.Model.PrinterTypeSettings, Garvifen.Common.BusinessObjects.Printers.PrinterTypeSettings>());
        }

        #region Properties

        /// <summary>
        /// Each dependency property resolves from DependencyManager on first read and caches the
        /// result in its backing field. A null result is not cached by the ?? pattern, so it is
        /// resolved again on the next read.
        /// </summary>
        protected IConnectionManager ConnectionManager
        {
            get
            {
                return this.connectionManager ?? (this.connectionManager = DependencyManager.Resolve<IConnectionManager>());
            }
        }

        /// <summary>
        /// Static cache, so the first instance that reads it fixes the SettingsManager for all
        /// instances in the process.
        /// </summary>
        protected static SettingsConfig.SettingsManager SettingsManager
        {
            get
            {
                return settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsConfig.SettingsManager>());
            }
        }


        protected Settings Settings
        {
            get
            {
                return this.setting ?? (this.setting = DependencyManager.Resolve<Settings>());
            }
        }

        protected IDBSettingsConfig SettingDbConfig
        {
            get
            {
                return this.settingDbConfig ?? (this.settingDbConfig = DependencyManager.Resolve<IDBSettingsConfig>());
            }
        }

        protected IMultimediaDownloader MultimediaDownloader
        {
            get
            {
                return
                    this.multimediaDownloader ?? (this.multimediaDownloader = DependencyManager.Resolve<IMultimediaDownloader>());
            }
        }

        protected IDBCassetteManager CassetteManager
        {
            get
            {
                return this.cassetteManager ?? (this.cassetteManager = DependencyManager.Resolve<IDBCassetteManager>());
            }
        }
        protected IDBKioskData KioskData
        {
            get
            {
                return this.kioskData ?? (this.kioskData = DependencyManager.Resolve<IDBKioskData>());
            }
        }

        /// <summary>
        /// Each raise point reads this field at the moment it fires, so changing it at run time
        /// affects the next event without a restart.
        /// </summary>
        public bool CallEventsAsync
        {
            get { return callEventsAsync; }
            set { callEventsAsync = value; }
        }

        /// <summary>
        /// Флаг определяющий возможность активации/деактивации купюроприемника. Если true деактивация купюроприемника запрещена
        /// </summary>
        public int PaymentReceiverState { get; set; }

        #endregion

        #region Events

        
        /// <summary>
        /// Raised, directly or through the captured context, when the server forbids payments or
        /// failures reach the retry limit. The controller thread sets ReceivePaymentsEnabled to
        /// false right after.
        /// </summary>
        public event EventHandler DisableReceivePayments;
        /// <summary>
        /// Raised when the server allows payments and no failures are pending, and also by
        /// TriggerServicesPage before each service download pass.
        /// </summary>
        public event EventHandler EnableReceivePayments;
        public event EventHandler KioskPropertiesUpdated;
        public event EventHandler PlayListUpdated;
        /// <summary>
        /// The argument carries the needFullUpdate value. It is false for the partial events sent
        /// every fifty-one valid services and true for the final event after a full services
        /// refresh.
        /// </summary>
        public event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;
        public event EventHandler ButtonsInfoUpdated;
        public event EventHandler ButtonsTypeUpdated;
        public event EventHandler UsersUpdated;
        public event EventHandler LanguagesUpdated;
        public event EventHandler StatisticsTypeUpdated;
        public event EventHandler ServiceParamsUpdated;
        #endregion

        #region IInitializable

        /// <summary>
        /// Инициализация приемника платежей.
        /// </summary>
        public void Initialize()
        {
            Logger.Info("Инициализация модуля...");
            // A second call tears the running threads down first, so each instance runs at most
            // one controller thread and one status-sender thread at a time.
            if (this.isInitialized)
            {
                Logger.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }

            try
            {
                // Read before the threads start because StatusSenderThread uses pingFrequency as
                // its very first wait interval.
                this.ReadKioskProperties();
                // Application.MainWindow is a dispatcher-bound WPF property. When there is no main
                // window yet, no handler is attached and touch times are never recorded for this
                // run.
                var mainWin = Application.Current.MainWindow;
                if (mainWin != null)
                {
                    Mouse.AddMouseDownHandler(mainWin, MouseButtonHandler);
                }

                // All three events start unset: the controller loop runs, the status sender is
                // held at its pause wait, and no shutdown is requested.
                this.controllerEvent = new ManualResetEvent(false);
                _pauseCommandExecutingEvent = new ManualResetEvent(false);
                _shutdownCommandExecutingEvent = new ManualResetEvent(false);

                this.statusSenderThread = new Thread(this.StatusSenderThread);
                // Both threads are MTA because they only make service calls and database work and
                // create no WPF objects.
                this.statusSenderThread.SetApartmentState(ApartmentState.MTA);
                this.statusSenderThread.Name = "StatusSender";

                this.controllerThread = new Thread(this.RemoteControllerThread);
                this.controllerThread.SetApartmentState(ApartmentState.MTA);
                this.controllerThread.Name = "RemoteController";

                // The status sender is started first, but it first waits pingFrequency seconds and
                // then blocks on the pause event until a command begins.
                this.statusSenderThread.Start();
                this.controllerThread.Start();
            }
            catch (Exception e)
            {
                // A failure here is only logged. The initialized flag below is still set, so a
                // later Initialize or Uninitialize treats the module as started.
                Logger.Error(e);
            }

            this.isInitialized = true;
            Logger.Info("Инициализация модуля выполнена");
        }

        /// <summary>
        /// Runs on the UI thread for every mouse press routed through the main window and only
        /// records the time. The background threads read _touchTime when they build status reports.
        /// </summary>
        void MouseButtonHandler(object sender, MouseButtonEventArgs e)
        {
            _touchTime = DateTime.Now;
        }

        /// <summary>
        /// Деинициализация приемника платежей.
        /// </summary>
        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");
            try
            {
                // Calling Uninitialize on a module that is not initialized only writes a log line.
                if (this.isInitialized)
                {
                    // All three events are set before any join. The controller loop ends at its
                    // next one-second wait, and the status sender leaves its pause wait and then
                    // sees the shutdown event on its next loop check.
                    this.controllerEvent.Set(); // Останавливает все процессы
                    _shutdownCommandExecutingEvent.Set();
                    _pauseCommandExecutingEvent.Set();

                    // если один либо оба квеста не стартовали, то ждать нечего
                    if (this.controllerThread != null && this.controllerThread.IsAlive && this.statusSenderThread != null && this.statusSenderThread.IsAlive)
                    {
                        // Join blocks until each loop finishes the step in progress, which can be
                        // a long download, a retry sleep in SetCommandStatus or a server call.
                        this.controllerThread.Join();
                        this.statusSenderThread.Join();
                    }
                    
                    // The handles are closed after the wait above. Initialize creates new ones on
                    // the next start, so they are never reused.
                    this.controllerEvent.Close();
                    _shutdownCommandExecutingEvent.Close();
                    _pauseCommandExecutingEvent.Close();

                    this.isInitialized = false;
                    Logger.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    Logger.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        #region RemoteController Members

        /// <summary>
        /// True between a completed Initialize and a completed Uninitialize.
        /// </summary>
        public bool IsInitialized
        {
            get { return this.isInitialized; }
        }

        /// <summary>
        /// Local record of whether acceptance is switched on. Only the controller thread writes it,
        /// right after raising the matching event, and uses it so each switch is announced once
        /// rather than on every tick.
        /// </summary>
        public bool ReceivePaymentsEnabled { get; private set; }

        #endregion

        #region Event Trigger

        /// <summary>
        /// Each trigger checks for subscribers and raises its event synchronously on the calling
        /// thread. The callbacks below call these triggers when they are posted through
        /// asyncOperation.
        /// </summary>
        private void OnDisableReceivePayments()
        {
            if (DisableReceivePayments != null)
            {
                DisableReceivePayments(this, EventArgs.Empty);
            }
        }

        private void OnEnableReceivePayments()
        {
            if (EnableReceivePayments != null)
            {
                EnableReceivePayments(this, EventArgs.Empty);
            }
        }

        private void OnKioskPropertiesUpdated()
        {
            if (this.KioskPropertiesUpdated != null)
            {
                this.KioskPropertiesUpdated(this, EventArgs.Empty);
            }
        }

        private void OnPlayListUpdated()
        {
            if (this.PlayListUpdated != null)
            {
                this.PlayListUpdated(this, EventArgs.Empty);
            }
        }

        private void OnButtonsInfoUpdated()
        {
            if (ButtonsInfoUpdated != null)
            {
                ButtonsInfoUpdated(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// needFullUpdate is passed through to ServiceUpdateEventArgs. It defaults to false, the
        /// value used for the partial updates during a services refresh.
        /// </summary>
        private void OnServicesUpdated(bool needFullUpdate = false)
        {
            if (ServicesUpdated != null)
            {
                ServicesUpdated(this, new ServiceUpdateEventArgs(needFullUpdate));
            }
        }

        private void OnUsersUpdated()
        {
            if (UsersUpdated != null)
            {
                UsersUpdated(this, EventArgs.Empty);
            }
        }

        private void OnLanguagesUpdated()
        {
            if (this.LanguagesUpdated != null)
            {
                this.LanguagesUpdated(this, EventArgs.Empty);
            }
        }
        private void OnStatisticsTypesUpdated()
        {
            if (StatisticsTypeUpdated != null)
            {
                StatisticsTypeUpdated(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Raises ServiceParamsUpdated and then ServicesUpdated, but both only when
        /// ServiceParamsUpdated has at least one subscriber. The needFullUpdate argument reaches
        /// only the second event.
        /// </summary>
        private void OnServiceParamsUpdated(bool needFullUpdate = false)
        {
            if (ServiceParamsUpdated != null)
            {
                ServiceParamsUpdated(this, EventArgs.Empty);
                if (ServicesUpdated != null)
                {
                    ServicesUpdated(this, new ServiceUpdateEventArgs(needFullUpdate));
                }
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// The SendOrPostCallback targets run on the captured synchronization context. Their state
        /// argument is ignored, except in ServicesUpdatedCallback.
        /// </summary>
        private void DisableReceivePaymentsCallback(object arg)
        {
            this.OnDisableReceivePayments();
        }

        private void EnableReceivePaymentsCallback(object arg)
        {
            this.OnEnableReceivePayments();
        }

        private void KioskPropertiesUpdatedCallback(object arg)
        {
            this.OnKioskPropertiesUpdated();
        }

        private void PlayListUpdatedCallback(object arg)
        {
            this.OnPlayListUpdated();
        }

        private void ServicesUpdatedCallback(object arg)
        {
            // The argument is the boxed needFullUpdate from PostServicesUpdated. Equals(arg, true)
            // yields false for null or any value other than a boxed true, so only an explicit true
            // requests a full update.
            bool needFullUpdate = Equals(arg, true);
            this.OnServicesUpdated(needFullUpdate);
        }

        private void ButtonsInfoUpdatedCallback(object arg)
        {
            this.OnButtonsInfoUpdated();
        }

        private void UsersUpdatedCallback(object arg)
        {
            this.OnUsersUpdated();
        }

        private void LanguagesUpdatedCallback(object arg)
        {
            this.OnLanguagesUpdated();
        }
        private void StatisticsTypesCallback(object arg)
        {
            OnStatisticsTypesUpdated();
        }

        private void ServiceParamsCallback(object arg)
        {
            // Always requests a partial update.
            bool needFullUpdate = false;
            OnServiceParamsUpdated(needFullUpdate);
        }
        #endregion

        #endregion

        #region Control the loop.


        /// <summary>
        /// Sets pingFrequency in seconds from the stored PingFrequency property. A stored "30"
        /// gives 30, while a missing, empty or non-integer value, or any database error, falls back
        /// to 600.
        /// </summary>
        private void ReadKioskProperties()
        {
            try
            {
                var pingFrequencyStr = this.KioskData.GetKioskProperty(KioskPropertyKeys.PingFrequency);
                int frequency;
                // IsNullOrEmpty short-circuits, so an empty value goes straight to the default
                // without attempting a parse.
                if (!string.IsNullOrEmpty(pingFrequencyStr) && int.TryParse(pingFrequencyStr, out frequency))
                {
                    this.pingFrequency = frequency;
                }
                else
                {
                    this.pingFrequency = 600;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                this.pingFrequency = 600;
            }
        }

        /// <summary>
        /// Получение сообщения для экрана покупателя в случае запрета приема платежей
        /// или пустое поле если все прошло удачно.
        /// </summary>
        public string ServerMessage { get; set; }

        #endregion

        #region IRemoteController

        /// <summary>
        /// Запланировать синхронизацию времени с сервером при следующем выходе на связь.
        /// </summary>
        public void UpdateTime()
        {
            // Skips the request when a sync finished within the last minute. With the last sync at
            // 10:00:00, a call at 10:00:40 returns here while a call at 10:01:10 schedules a new
            // sync. A stored sync time later than the current clock also schedules one.
            if (DateTime.Now >= _timeUpdateDate && (DateTime.Now <= _timeUpdateDate + TimeSpan.FromMinutes(1)))
            {
                RemoteController.Logger.InfoFormat("Повторная синхронизация времени не нужна. Текущее время {0}, время последней синхронизации {1}", DateTime.Now , _timeUpdateDate);
                return;
            }

            RemoteController.Logger.InfoFormat("запланирована синхронизация времени при следующем выходе на связь. Текущее время {0}, время последней синхронизации {1}", DateTime.Now, _timeUpdateDate);
            // Setting all three dates to now makes the controller thread's next tick, within about
            // a second, run both SynchronizeTime and ExecuteServerCommands. It also cancels any
            // retry back-off held in _nextConnectDate.
            this._nextConnectDate = DateTime.Now;
            this._nextGetCommands = DateTime.Now;
            this._nextTimeSynchronize = DateTime.Now;
        }

        /// <summary>
        /// Runs ForceSynchronizeTime on a BackgroundWorker thread, bypassing the daily schedule. An
        /// exception that escapes TimeSynchronizerThread, such as the one for a missing connection,
        /// reaches the callback as RunWorkerCompletedEventArgs.Error.
        /// </summary>
        public void SyncUpdateTime(RunWorkerCompletedEventHandler callback)
        {
            var synctimeWorker = new BackgroundWorker();
            synctimeWorker.DoWork += this.TimeSynchronizerThread;
            synctimeWorker.RunWorkerCompleted += callback;
            synctimeWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Clears the back-off and the command schedule, so the controller's next tick contacts the
        /// server for commands. Unlike UpdateTime, it leaves the daily time-sync date alone.
        /// </summary>
        public void ForceCommandFetch()
        {
            this._nextConnectDate = this._nextGetCommands = DateTime.Now;
        }

        #endregion

        #region Dependency manager

        protected IDBTerminalDataProvider TerminalDataProvider
        {
            get
            {
                return this._dbTerminalDataProvider ??
                  (this._dbTerminalDataProvider = DependencyManager.Resolve<IDBTerminalDataProvider>());
            }
        }

        private IDBKioskData _dbKioskPropertiesProvider;
        protected IDBKioskData DbKioskPropertiesProvider
        {
            get
            {
                return _dbKioskPropertiesProvider ?? (_dbKioskPropertiesProvider = DependencyManager.Resolve<IDBKioskData>());
            }
        }

        private IPaymentsReceiver _paymentsReceiver;
        protected IPaymentsReceiver PaymentsReceiver
        {
            get
            {
                return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());
            }
        }

        private IEncashmentManager _encashmentManager;
        protected IEncashmentManager EncashmentManager
        {
            get
            {
                return _encashmentManager ?? (_encashmentManager = DependencyManager.Resolve<IEncashmentManager>());
            }
        }
        #endregion

        #region Методы обработки команд с сервера

        #region Опрос сервера

        /// <summary>
        /// Основной поток.
        /// </summary>
        private void RemoteControllerThread()
        {
            // если есть хотя бы 1 сервис, то обновление сервисов не трогаем
            try
            {
                // Each flag is true when its local table is empty. A fresh database therefore
                // pulls everything on the first idle connect, while a populated one waits for
                // explicit server commands.
                int defCount = 0;
                _needUpdateServicesInfo = this.TerminalDataProvider.ServicesCount == defCount;

                _needUpdateUsers = this.TerminalDataProvider.ServiceUsersCount == defCount;
                // Kiosk properties are also refetched when any required header key is missing,
                // even if other properties are stored.
                _needUpdateKioskProperties =
                    this.TerminalDataProvider.KioskPropertiesCount == defCount || this.HeaderPropertiesDownloadRequired();

                // The playlist is fetched only when its table is empty and the advertisement
                // player is enabled in the UI settings.
                _needUpdatePlayList = this.TerminalDataProvider.PlayListFilesCount == defCount && Settings.UISettings.AdvertisementPlayerEnabled;

                _needUpdateAddressList = this.TerminalDataProvider.AddressesCount == defCount;
                _needUpdateDefLeng = this.TerminalDataProvider.LanguagesCount == defCount;

                _needUpdateSurveys = this.TerminalDataProvider.SurveyQuestionCount == defCount;
            }
            catch (Exception exception)
            {
                // при ошибке чтения из базы обновляем все данные
                Logger.Error(exception);
                // A database read error leaves the local state unknown, so every refresh is
                // scheduled for the first idle connect.
                this._needUpdateServicesInfo = true;
                this._needUpdateUsers = true;
                this._needUpdateKioskProperties = true;
                this._needUpdatePlayList = true;
                this._needUpdateAddressList = true;
                this._needUpdateDefLeng = true;
                this._needUpdateSurveys = true;
            }

            // Polls once a second until controllerEvent is set; WaitOne(1000) serves both as the
            // tick and as the shutdown check. Every server action is wrapped in ExecuteAction, so
            // a failure only delays the next attempt and never ends the thread.
            while (!this.controllerEvent.WaitOne(1000, false))
            {
                if (this.ConnectionManager.IsConnected)
                {
                    // The three actions share one back-off date. If the version send fails,
                    // ExecuteAction moves _nextConnectDate ahead and the two calls after it return
                    // at once on this tick.
                    this.ExecuteAction(this.SendSoftVersion);

                    this.ExecuteAction(this.SynchronizeTime);

                    this.ExecuteAction(this.ExecuteServerCommands);

                    // Payments are switched off when the server forbids them or failures reach
                    // NetworkSettings.RetryCount. They are switched back on only when the counter
                    // is exactly zero and the server allows them. With RetryCount 3, three counted
                    // failures disable acceptance, and a later server call that resets the counter
                    // lets the next tick enable it again.
                    if (this.ReceivePaymentsEnabled)
                    {
                        if (!this.serverAllowReceivePayments || this._abortiveAttemptsCount >= this.Settings.NetworkSettings.RetryCount)
                        {
                            // Waits for a payment in progress to finish before switching
                            // acceptance off. It checks at i = 0 to 60, one second apart, about 61
                            // seconds at most, and then switches off whether or not the payment
                            // has finished.
                            for (int i = 0; i <= 60; i++)
                            {
                                if (!PaymentProcessing.IsBusy)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                            }

                            // The event is posted or raised before the flag changes, so the flag
                            // records that the switch has been announced.
                            if (this.callEventsAsync)
                            {
                                this.asyncOperation.Post(this.disableReceivePaymentsCallback, null);
                            }
                            else
                            {
                                this.OnDisableReceivePayments();
                            }

                            this.ReceivePaymentsEnabled = false;
                        }
                    }
                    else if (this._abortiveAttemptsCount == 0 && this.serverAllowReceivePayments)
                    {
                        // Enabling requires a failure count of exactly zero, stricter than the
                        // disable threshold. Once acceptance is off, even a single counted failure
                        // keeps it off until a successful call resets the counter.
                        if (this.callEventsAsync)
                        {
                            this.asyncOperation.Post(this.enableReceivePaymentsCallback, null);
                        }
                        else
                        {
                            this.OnEnableReceivePayments();
                        }

                        this.ReceivePaymentsEnabled = true;
                    }
                }

            }
        }

        /// <summary>
        /// Поток плановых выходов на связь во время выполнения команд.
        /// </summary>
        private void StatusSenderThread()
        {
            // Each pass waits pingFrequency seconds for shutdown, then blocks until a command is
            // running. The interval is read again on every pass, so a frequency changed by
            // ReadKioskProperties applies from the next wait.
            while (!this._shutdownCommandExecutingEvent.WaitOne(TimeSpan.FromSeconds(this.pingFrequency)))
            {
                this._pauseCommandExecutingEvent.WaitOne();
                if (this.ConnectionManager.IsConnected)
                {
                    // DoPlannedConnect goes through ExecuteAction, so it shares the controller's
                    // back-off date and failure counter. A failed planned report therefore also
                    // delays the controller thread.
                    this.ExecuteAction(this.DoPlannedConnect);
                }
                else
                {
                    Logger.InfoFormat("Подключение к серверу невозможно из-за отсуствия соединения");
                }
            }
        }

        /// <summary>
        /// Плановый выход на связь.
        /// </summary>
        private void DoPlannedConnect()
        {
            // Skips the report while the shared back-off is active or while the previous planned
            // report is less than pingFrequency seconds old.
            if (this._nextConnectDate >= DateTime.Now || this._nextPlannedConnect >= DateTime.Now)
            {
                return;
            }

            // Each report opens its own service client from ConnectionManager and disposes it when
            // the using block ends, including on an exception.
            using (IUpdatesService client = this.ConnectionManager.UpdatesService)
            {
                Logger.InfoFormat("Плановый выход на связь... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                var identity = WindowsIdentity.GetCurrent();
                // The report carries the last opened cassette ID, the UTC kiosk time, the hardware
                // snapshot, the last touch time and the current Windows account name and SID
                // string. The SID is read from the identity's primary SID claim, the same value as
                // its User (which Mono does not implement); identities without one send null.
                PlannedConnectArgs args = new PlannedConnectArgs(this.CassetteManager.LastOpenCassetteId)
                {
                    KioskTimeUtc = DateTime.UtcNow,
                    ComputerInfo = this._computerInfo.CurrentData,
                    LastTouchDate = this._touchTime,
                    MachineName = identity.Name,
                    UserId = identity.FindFirst(ClaimTypes.PrimarySid)?.Value,
                };

                string balanceStr = null;
                string locationDataStr = null;
                // Without an active interface, the signal fields keep their defaults and both
                // balance and cell data are treated as null.
                var iface = this.ConnectionManager.CurrentInterface;

                if (iface != null)
                {
                    args.SignalQuality = iface.SignalQuality;
                    args.ModemSignalQuality = iface.SignalQuality;
                    balanceStr = iface.Balance;
                    locationDataStr = iface.LocationData;
                }

                // Balance and cell data are sent only when they differ from the last value sent by
                // either thread, which keeps repeated reports small. A change to null is stored,
                // so the next non-null value counts as a change again.
                if (this._savedBalance != balanceStr)
                {
                    args.Balance = balanceStr;
                    this._savedBalance = balanceStr;
                }
                if (this._savedCellData != locationDataStr)
                {
                    args.CellData = locationDataStr;
                    this._savedCellData = locationDataStr;
                }

                if (this.PaymentsReceiver != null)
                {
                    args.ErrorType = this.PaymentsReceiver.ErrorType;
                }

                // A null answer means the server gave no verdict. Payment permission is withdrawn,
                // and the exception makes ExecuteAction count a failure and back off for one
                // minute.
                if (client.DoPlannedConnect(args) == null)
                {
                    this.serverAllowReceivePayments = false;
                    throw new Exception("Не удалось получить PlannedConectResult. Переводим терминал в нерабочее состояние.");
                }

                Logger.InfoFormat("Плановый выход на связь успешен. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            }

            // Moved ahead only after a successful report, so a failed one is retried as soon as
            // the back-off expires.
            this._nextPlannedConnect = DateTime.Now.AddSeconds(this.pingFrequency);
        }

        /// <summary>
        /// Проверка целостности профиля. Возвращает флаг необходимости обновления профиля.
        /// </summary>
        /// <returns></returns>
        private bool HeaderPropertiesDownloadRequired()
        {
            // Treats each RequiredHeaderPart member name as a kiosk property key. If the enum has
            // three members and one of their names is not stored, the result is true and the
            // properties are refetched.
            return
                Enum.GetValues(typeof(RequiredHeaderPart)).Cast<object>()
                    .Any(x => !this.DbKioskPropertiesProvider.HasKey(x.ToString()));
        }

        /// <summary>
        /// Выход на связь.
        /// </summary>
        private void ExecuteServerCommands()
        {
            // Runs only after both the back-off date and the command schedule have passed. The
            // schedule moves pingFrequency seconds ahead only at the end of a cycle in which no
            // exception escaped.
            if (this._nextConnectDate >= DateTime.Now || this._nextGetCommands >= DateTime.Now)
            {
                return;
            }

            using (IUpdatesService client = this.ConnectionManager.UpdatesService)
            {
                Logger.InfoFormat("Выход на связь... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                var identity = WindowsIdentity.GetCurrent();
                // Builds the same status report as DoPlannedConnect. Here the answer also sets
                // payment permission and the number of queued commands. The identity is checked
                // for null.
                PlannedConnectArgs args = new PlannedConnectArgs(this.CassetteManager.LastOpenCassetteId)
                {
                    KioskTimeUtc = DateTime.UtcNow,
                    ComputerInfo = this._computerInfo.CurrentData,
                    LastTouchDate = this._touchTime,
                    MachineName = identity == null ? null : identity.Name,
                    UserId = identity == null ? null : identity.FindFirst(ClaimTypes.PrimarySid)?.Value,
                };

                string balanceStr = null;
                string locationDataStr = null;
                var iface = this.ConnectionManager.CurrentInterface;

                if (iface != null)
                {
                    args.SignalQuality = iface.SignalQuality;
                    args.ModemSignalQuality = iface.SignalQuality;
                    balanceStr = iface.Balance;
                    locationDataStr = iface.LocationData;
                }

                // The change check uses _savedBalance and _savedCellData, which the status-sender
                // thread also updates. A value already reported by one thread is therefore not
                // repeated by the other.
                if ((this._savedBalance == null && balanceStr != null) || this._savedBalance != balanceStr)
                {
                    args.Balance = balanceStr;
                    this._savedBalance = balanceStr;
                }
                if ((this._savedCellData == null && locationDataStr != null) ||
                    this._savedCellData != locationDataStr)
                {
                    args.CellData = locationDataStr;
                    this._savedCellData = locationDataStr;
                }

                if (this.PaymentsReceiver != null)
                {
                    args.ErrorType = this.PaymentsReceiver.ErrorType;
                }

                Garvifen.Common.BusinessObjects.PlannedConnectResult result = client.DoPlannedConnect(args);

                if (result == null)
                {
                    this.serverAllowReceivePayments = false;

                    throw new Exception("Не удалось получить PlannedConectResult. Переводим терминал в нерабочее состояние.");
                }

                Logger.InfoFormat("Выход на связь успешен. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);

                if (result.CommandsCount > 0)
                {
                    Logger.InfoFormat("Количество не выполненных команд на сервере: {0}", result.CommandsCount);
                }

                // ServerMessage receives the server's explanation text, null or empty when nothing
                // is wrong. It is overwritten on every successful report, so an old message
                // disappears once the server stops sending it.
                this.ServerMessage = result.AllowReceivePaymentsDescrition;
                if (!string.IsNullOrEmpty(result.AllowReceivePaymentsDescrition))
                {
                    Logger.WarnFormat("Получено сообщение с сервера: {0}.", result.AllowReceivePaymentsDescrition);
                }

                if (result.AllowReceivePayments)
                {
                    Logger.InfoFormat("Сервер разрешил принимать платежи на этом терминале.");
                }
                else
                {
                    Logger.WarnFormat("Сервер запретил принимать платежи на этом терминале. " +
                    "Терминал будет переведен в нерабочее состояние.");
                }

                // Stored before any command runs, so TriggerServicesPage and the next controller
                // tick both see the fresh verdict.
                this.serverAllowReceivePayments = result.AllowReceivePayments;

                // Commands are processed only when the server reports at least one and no shutdown
                // arrived during a 500 ms wait. Otherwise the optional refreshes in the else
                // branch run instead.
                if (result.CommandsCount > 0 &&
                !this.controllerEvent.WaitOne(500, false))
                {
                    Logger.Info("Запуск роботы потока StatusSender.");
                    // The status sender is released before the first GetCommand, so planned
                    // reports keep flowing while that command is fetched and run. Each
                    // ExecuteRequiredCommand resets the event in its finally block when its
                    // handler ends.
                    this._pauseCommandExecutingEvent.Set();
                    Logger.InfoFormat("Получение команды с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                    // Commands are pulled one at a time. The queue length from the report serves
                    // as a local countdown and is not fetched again.
                    command = client.GetCommand();
                    Logger.InfoFormat("Получение команды с сервера завершено. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);

                    // Stops when the countdown reaches zero, when the server returns no command,
                    // or when shutdown is signalled during the 500 ms wait. With CommandsCount 3
                    // and a RestartSoftware second, the count goes 3 to 2 after the first command,
                    // then 0 to -1 after the restart, so no third fetch happens.
                    while (result.CommandsCount > 0 && command != null && !this.controllerEvent.WaitOne(500, false))
                    {
                        Logger.InfoFormat("Получена команда с сервера #{0}. Идентификатор команды: {1}", command.KioskCommandID, command.CommandID);

                        // Each command starts as a success with no message. The handler marks
                        // failures and fills ErrorMessage, and most handlers report the outcome
                        // themselves through SetCommandStatus.
                        command.ErrorMessage = null;
                        command.ExecutedSuccess = true;

                        switch (command.CommandID)
                        {
                            case (int)KioskCommandType.GetSoftware:
                                // A successful update requests a restart, so the countdown is
                                // zeroed to stop fetching further commands. When no update is
                                // available, the loop continues with the next command.
                                if (this.UpdateSoftware(client))
                                {
                                    result.CommandsCount = 0;
                                }

                                break;
                            case (int)KioskCommandType.RestartSoftware:
                                this.RestartSoftware(client);
                                // Restart and reboot hand control to DispatcherController for
                                // exit, so the countdown is zeroed and no more commands are
                                // fetched in this cycle.
                                result.CommandsCount = 0;
                                break;
                            case (int)KioskCommandType.RestartOS:
                                this.RestartOS(client);
                                result.CommandsCount = 0;
                                break;
                            case (int)KioskCommandType.UpdateServices:
                                this.ExecuteRequiredCommand(this.UpdateServices, client);
                                // Running the command also satisfies the pending startup refresh,
                                // so it is not repeated when the queue is empty.
                                this._needUpdateServicesInfo = false;
                                break;
                            case (int)KioskCommandType.UpdateUsers:
                                this.ExecuteRequiredCommand(this.UpdateUsers, client);
                                this._needUpdateUsers = false;
                                break;
                            case (int)KioskCommandType.UpdateServerSettings:
                                this.ExecuteRequiredCommand(this.UpdateKioskProperties, client);
                                this._needUpdateKioskProperties = false;
                                // The ping frequency is read again because the refreshed kiosk
                                // properties can change it.
                                this.ReadKioskProperties();
                                break;
                            case (int)KioskCommandType.UpdatePlayList:
                                this.ExecuteRequiredCommand(this.UpdatePlayList, client);
                                break;
                            case (int)KioskCommandType.SendLogsToServer:
                                this.ExecuteRequiredCommand(this.SendLogsToServer, client);
                                break;
                            case (int)KioskCommandType.DownloadFilm:
                                this.ExecuteRequiredCommand(this.DownloadFilm, client);
                                break;
                            case (int)KioskCommandType.UpdateAddressTable:
                                this.ExecuteRequiredCommand(this.UpdateAddressTable, client);
                                break;
                            case (int)KioskCommandType.UpdateStatistic:
                                ExecuteRequiredCommand(this.UpdateStatisticsTypes, client);
                                _needUpdateStatistic = false;
                                break;
                            case (int)KioskCommandType.UpdateLanguages:
                                ExecuteRequiredCommand(this.UpdateLanguages, client);
                                break;
                            case (int)KioskCommandType.ClearCachedRequests:
                                this.ExecuteRequiredCommand(this.ClearCachedRequests, client);
                                break;
                            case (int)KioskCommandType.UpdateMap:
                                ExecuteRequiredCommand(this.UpdateLocationMap, client);
                                break;
                            case (int)KioskCommandType.UpdateBanners:
                                ExecuteRequiredCommand(this.DownloadBanners, client);
                                break;
                            case (int)KioskCommandType.UpdateSurvey:
                                ExecuteRequiredCommand(this.UpdateSurvey, client);
                                break;
                            case (int)KioskCommandType.RemoteEncashment:
                                // this.command is the same object as the command being handled. It
                                // is passed explicitly to handlers that read RawArgs.
                                ExecuteRequiredCommand(this.PerformRemoteEncashment, client, this.command);
                                break;
                            case (int)KioskCommandType.Shutdown:
                                // Calls ShutdownOS directly, outside ExecuteRequiredCommand, and
                                // leaves the countdown unchanged.
                                this.ShutdownOS(client);
                                break;
                            case (int)KioskCommandType.UpdateBillAccepInfos:
                                ExecuteRequiredCommand(this.UpdateBillAcceptInfos, client);
                                break;
                            case (int)KioskCommandType.GenerateCertificate:
                                this.ExecuteRequiredCommand(this.GenerateCertificate, client, command);
                                break;
                            case (int)KioskCommandType.ExecuteQuery:
                                this.ExecuteRequiredCommand(this.ExecuteQuery, client);
                                break;
                            case (int)KioskCommandType.UpdateSurveyNew:
                                this.ExecuteRequiredCommand(this.UpdateSurvey, client);
                                break;
                            case (int)KioskCommandType.UpdateEnableRoute:
                                this.ExecuteRequiredCommand(this.UpdateEnableRoute, client, command);
                                break;
                            case (int)KioskCommandType.DisableAuthorizationLock:
                                this.ExecuteRequiredCommand(this.DisableAuthorizationLock, client, this.command);
                                break;
                            case (int)KioskCommandType.UpdateVirtualPortSecurity:
                                this.ExecuteRequiredCommand(this.UpdateVirtualPortSecurity, client);
                                break;
                            case (int)KioskCommandType.ReinitializeValidator:
                                this.ExecuteRequiredCommand(this.ReinitializeValidator, client);
                                break;
                            case (int)KioskCommandType.UpdateKioskConfiguration:
                                this.ExecuteRequiredCommand(this.UpdateKioskConfiguration, client, this.command);
                                break;
                            case (int)KioskCommandType.EnableFirewall:
                                this.ExecuteRequiredCommand(this.EnableFirewall, client, this.command);
                                break;
                            default:
                                Logger.Warn("Неизвестная команда");
                                // An unknown command ID is stamped and sent back as failed with a
                                // single SetCommandStatus call on the client, without the retry
                                // loop.
                                this.command.ExecutedTime = DateTime.UtcNow;
                                this.command.ExecutedSuccess = false;
                                client.SetCommandStatus(this.command);
                                break;
                        }

                        // Every handled command counts down, including unknown ones. A handler
                        // that zeroed the count drives it to -1, which ends the loop.
                        result.CommandsCount--;

                        // The next command is fetched only if more remain and no shutdown arrived
                        // during the 500 ms pause between commands.
                        if (result.CommandsCount > 0 && !this.controllerEvent.WaitOne(500, false))
                        {
                            Logger.InfoFormat("Получение команды с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                            command = client.GetCommand();
                            Logger.InfoFormat("Получение команды с сервера завершено. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                        }
                    }
                }
                else
                {
                    // Clearing the shared command makes the refresh handlers below skip their
                    // status reports. SetCommandStatus returns at once on null, and the handlers
                    // check command before they write to it.
                    this.command = null;

                    // The refreshes run in a fixed order: languages, services, users, properties,
                    // playlist, addresses, statistics, surveys, each after a 500 ms shutdown
                    // check. A flag is cleared only after its handler returns. An exception
                    // escaping a handler leaves that flag and all later ones set for the next idle
                    // cycle.
                    if (this._needUpdateDefLeng && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateLanguages, client);
                        this._needUpdateDefLeng = false;
                    }

                    if (this._needUpdateServicesInfo && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateServices, client);
                        this._needUpdateServicesInfo = false;
                    }

                    if (this._needUpdateUsers && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateUsers, client);
                        this._needUpdateUsers = false;
                    }

                    if (this._needUpdateKioskProperties && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateKioskProperties, client);
                        this._needUpdateKioskProperties = false;
                        this.ReadKioskProperties();
                    }

                    if (this._needUpdatePlayList && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdatePlayList, client);
                        this._needUpdatePlayList = false;
                    }
                    if (this._needUpdateAddressList && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateAddressTable, client);
                        this._needUpdateAddressList = false;
                    }
                    if (this._needUpdateStatistic && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateStatisticsTypes, client);
                        this._needUpdateStatistic = false;
                    }
                    if (this._needUpdateSurveys && !this.controllerEvent.WaitOne(500, false))
                    {
                        this.ExecuteRequiredCommand(this.UpdateSurvey, client);
                        this._needUpdateSurveys = false;
                    }
                }
            }

            // Ошибок не было, сбрасываем счетчик
            this._abortiveAttemptsCount = 0;
            // Reaching this point means no exception escaped the cycle. The failure counter has
            // just been reset, and the next fetch is due pingFrequency seconds from now, for
            // example 600 seconds with the default.
            this._nextGetCommands = DateTime.Now.AddSeconds(this.pingFrequency);
        }

        /// <summary>
        /// Sets the Windows clock from the server once a day. Each component of the returned
        /// DateTime is copied into a SYSTEMTIME, and Convert.ToInt16 cannot overflow because every
        /// component fits a short.
        /// </summary>
        private void SynchronizeTime()
        {

            // Runs only after both the shared back-off and the daily sync date have passed.
            if (this._nextConnectDate >= DateTime.Now || this._nextTimeSynchronize >= DateTime.Now)
            {
                return;
            }

            Logger.InfoFormat("Синхронизация времени с сервером... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            using (IUpdatesService client = this.ConnectionManager.UpdatesService)
            {
                DateTime serverTime = client.SynchronizeTime();
                Logger.InfoFormat("Время на сервере: {0}", serverTime);
                var winSystemTime = new Win32.SYSTEMTIME
                {
                    year = Convert.ToInt16(serverTime.Year),
                    month = Convert.ToInt16(serverTime.Month),
                    day = Convert.ToInt16(serverTime.Day),
                    hour = Convert.ToInt16(serverTime.Hour),
                    minute = Convert.ToInt16(serverTime.Minute),
                    second = Convert.ToInt16(serverTime.Second),
                    milliseconds = Convert.ToInt16(serverTime.Millisecond)
                };

                // The previous sync time is kept only for the log line below.
                DateTime lastUpdateTimeDate = this._timeUpdateDate;

                Win32.SetSystemTime(ref winSystemTime);
                // _timeUpdateDate is taken after the clock change, so UpdateTime measures its
                // one-minute window against the corrected clock.
                _timeUpdateDate = DateTime.Now;

                Logger.InfoFormat("Время предыдущей синхронизации {0}. Установленное время последней синхронизации {1}", lastUpdateTimeDate, _timeUpdateDate);
                Logger.Info("Синхронизация времени с сервером успешно выполнена");
                // Ошибок не было, сбрасываем счетчик
                this._abortiveAttemptsCount = 0;
                // The next scheduled sync is a day after a success. A failure leaves the date in
                // the past, so the sync is retried as soon as the back-off ends.
                this._nextTimeSynchronize = DateTime.Now.AddDays(1);
            }
            Logger.InfoFormat("Синхронизация времени с сервером. Обьем трафика после завершения операции: : {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        /// <summary>
        /// Синхронизация времени по запросу.
        /// </summary>
        public void TimeSynchronizerThread(object sender, EventArgs eventArgs)
        {
            // Runs on the BackgroundWorker started by SyncUpdateTime. Server faults, communication
            // errors and timeouts are handled here, so the completion callback sees no error for
            // them. A missing connection does reach it, as the CommunicationException thrown
            // below.
            if (this.ConnectionManager.IsConnected)
            {
                try
                {
                    this.ForceSynchronizeTime();
                }
                catch (FaultException<UpdatesServiceException> fe)
                {
                    Logger.Error(fe.Detail.Message);
                    // A server fault counts toward the failure threshold that disables payments.
                    // The two transport cases below are only logged.
                    _abortiveAttemptsCount++;
                }
                catch (CommunicationException ex)
                {
                    Logger.Info("Отправка данных неуспешна, повтор через 10 секунд", ex);
                }
                catch (TimeoutException)
                {
                    Logger.Info("Отправка данных неуспешна (таймаут), повтор через 30 секунд");
                }
            }
            else
            {
                throw new CommunicationException("Сервис синхронизации недоступен");
            }
        }

        /// <summary>
        /// Performs the same clock update as SynchronizeTime, but with no schedule check and no
        /// change to _nextTimeSynchronize, so the daily sync still runs at its planned time.
        /// </summary>
        private void ForceSynchronizeTime()
        {
            Logger.InfoFormat("Синхронизация времени с сервером... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            using (IUpdatesService client = this.ConnectionManager.UpdatesService)
            {
                DateTime serverTime = client.SynchronizeTime();
                Logger.InfoFormat("Время на сервере: {0}", serverTime);
                var winSystemTime = new Win32.SYSTEMTIME
                {
                    year = Convert.ToInt16(serverTime.Year),
                    month = Convert.ToInt16(serverTime.Month),
                    day = Convert.ToInt16(serverTime.Day),
                    hour = Convert.ToInt16(serverTime.Hour),
                    minute = Convert.ToInt16(serverTime.Minute),
                    second = Convert.ToInt16(serverTime.Second),
                    milliseconds = Convert.ToInt16(serverTime.Millisecond)
                };

                DateTime lastUpdateTimeDate = this._timeUpdateDate;

                Win32.SetSystemTime(ref winSystemTime);
                _timeUpdateDate = DateTime.Now;

                Logger.InfoFormat("Время предыдущей синхронизации {0}. Установленное время последней синхронизации {1}", lastUpdateTimeDate, _timeUpdateDate);
                Logger.Info("Синхронизация времени с сервером успешно выполнена");
                this._abortiveAttemptsCount = 0;
            }
            Logger.InfoFormat("Синхронизация времени с сервером. Обьем трафика после завершения операции: : {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        /// <summary>
        /// Загрузка версии ПО.
        /// </summary>
        private void SendSoftVersion()
        {
            if (!this._needSendSoftwareVersion)
            {
                return;
            }

            Logger.InfoFormat("Отсылка версии ПО на сервер... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            using (IUpdatesService client = this.ConnectionManager.UpdatesService)
            {
                client.UpdateSoftwareVersion(SoftwareVersion());

                Logger.Info("Отсылка версии ПО на сервер выполнена");
                this._needSendSoftwareVersion = false;
            }
            Logger.InfoFormat("Отсылка версии ПО на сервер. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        /// <summary>
        /// A ClickOnce-deployed run reports the deployment version, the same value that
        /// UpdateSoftware compares against. Otherwise the entry assembly's version is sent. Kept
        /// apart from SendSoftVersion, so a runtime without ClickOnce (Mono) fails only here and
        /// not the whole controller tick, which runs SendSoftVersion first.
        /// </summary>
        private static string SoftwareVersion()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }

            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Single guard for every controller and status-sender action. It skips the action while
        /// disconnected or backing off, and turns failures into a new back-off date instead of
        /// letting them end the calling thread.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            if (!this.ConnectionManager.IsConnected || this._nextConnectDate > DateTime.Now)
            {
                return;
            }

            try
            {
                action();
            }
            catch (FaultException<UpdatesServiceException> fe)
            {
                // FaultException<T> derives from CommunicationException, so this clause has to
                // stay before the general communication clause. Server-side faults count as failed
                // attempts and wait one minute.
                Logger.Error(fe.Detail.Message);
                _abortiveAttemptsCount++;
                this._nextConnectDate = DateTime.Now.AddMinutes(1);
            }
            catch (CommunicationException ex)
            {
                Logger.Info("Отправка данных неуспешна, повтор через 10 секунд", ex);
                // Transport problems wait 10 seconds and timeouts 30 seconds. Neither counts as a
                // failed attempt, so they do not disable payments on their own.
                this._nextConnectDate = DateTime.Now.AddSeconds(10);
            }
            catch (TimeoutException)
            {
                Logger.Info("Отправка данных неуспешна (таймаут), повтор через 30 секунд");
                this._nextConnectDate = DateTime.Now.AddSeconds(30);
            }
            catch (Exception e)
            {
                // Any other error counts as a failure and waits one minute. This includes a null
                // status answer and exceptions escaping a command handler.
                Logger.Error(e);
                _abortiveAttemptsCount++;
                this._nextConnectDate = DateTime.Now.AddMinutes(1);
            }
        }

        /// <summary>
        /// Releases the status-sender thread for the duration of the handler and pauses it again in
        /// finally, even when the handler throws. Planned reports therefore flow only while a
        /// command runs, and the handler's exception still propagates to the caller.
        /// </summary>
        private void ExecuteRequiredCommand(Action<IUpdatesService> action, IUpdatesService clnt)
        {
            try
            {
                Logger.Info("Запуск роботы потока StatusSender.");
                this._pauseCommandExecutingEvent.Set();
                Logger.Info("Выполнение команды по необходимости");
                action(clnt);
            }
            finally
            {
                Logger.Info("Выполнение команды завершено. Перевод потока StatusSender в режим ожидания");
                this._pauseCommandExecutingEvent.Reset();
            }
        }

        /// <summary>
        /// Variant for handlers that need the command itself, typically to read RawArgs.
        /// </summary>
        private void ExecuteRequiredCommand(Action<IUpdatesService, KioskCommand> action, IUpdatesService clnt, KioskCommand cmd)
        {
            try
            {
                Logger.Info("Запуск роботы потока StatusSender.");
                this._pauseCommandExecutingEvent.Set();
                action(clnt, cmd);
            }
            finally
            {
                Logger.Info("Выполнение команды завершено. Перевод потока StatusSender в режим ожидания");
                this._pauseCommandExecutingEvent.Reset();
            }
        }

        /// <summary>
        /// Отсылка статуса текущей команды на сервер с повторными попытками.
        /// </summary>
        /// <param name="client">Сервис для отсылки статуса команды обратно на сервер.</param>
        private void SetCommandStatus(IUpdatesService client)
        {
            // Does nothing when no command is current, which is how the refreshes run from the
            // idle branch avoid sending a report.
            if (this.command == null)
            {
                return;
            }

            // Makes up to four attempts. After each of the first three failures it sleeps 5
            // seconds, 15 seconds in all, and the fourth failure is rethrown to the handler's
            // caller, normally ending in ExecuteAction.
            int attempt = 0;
            while (true)
            {
                try
                {
                    // ExecutedTime is stamped again on every attempt, so the server sees the time
                    // of the attempt that succeeded.
                    this.command.ExecutedTime = DateTime.UtcNow;
                    Logger.InfoFormat("Попытка #{2} отсылки статуса команды ({1}) на сервер... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage, this.command.KioskCommandID, attempt + 1);
                    client.SetCommandStatus(this.command);
                    Logger.InfoFormat("Попытка #{2} отсылки статуса ({1}) команды на сервер успешна. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage, this.command.KioskCommandID, attempt + 1);
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    attempt++;
                    if (attempt <= 3)
                    {
                        Thread.Sleep(5000);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Перезагрузка ОС.
        /// </summary>
        /// <param name="client">Сервис для отсылки статуса команды обратно на сервер.</param>
        private void RestartOS(IUpdatesService client)
        {
            if (this.command == null)
            {
                return;
            }

            // The status is sent before the reboot request, since the outcome could not be
            // reported after the exit. A send that fails all four attempts throws and skips the
            // reboot.
            this.command.ExecutedSuccess = true;
            this.SetCommandStatus(client);

            DispatcherController.ShutdownDispatcher(ExitReason.OsReboot);
        }

        private void ShutdownOS(IUpdatesService client)
        {
            // A null command skips the report, because SetCommandStatus returns early, but the
            // shutdown is still requested.
            this.SetCommandStatus(client);

            DispatcherController.ShutdownDispatcher(ExitReason.OsShutdown);
        }

        /// <summary>
        /// Перезагрузка ПО.
        /// </summary>
        /// <param name="client">Сервис для отсылки статуса команды обратно на сервер.</param>
        private void RestartSoftware(IUpdatesService client)
        {
            if (this.command == null)
            {
                return;
            }

            this.command.ExecutedSuccess = true;
            // The status goes out first. The Restart exit reason is what this handler passes
            // to DispatcherController.
            this.SetCommandStatus(client);

            DispatcherController.ShutdownDispatcher(ExitReason.Restart);
        }

        /// <summary>
        /// Takes object so the method group fits Action&lt;IUpdatesService&gt;, and the as-cast
        /// gives back the same client. SendLogsLogic does the upload with the current command. Any
        /// failure is recorded with the machine name before the status is sent.
        /// </summary>
        private void SendLogsToServer(object state)
        {
            IUpdatesService client = state as IUpdatesService;
            Logger.InfoFormat("Отправка логов терминала на сервер... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);

            try
            {
                var dispatcher = new SendLogsLogic(this.command, client);
                dispatcher.Execute();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Logger.Error(ex.Message, ex.InnerException);

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage =
                        string.Format("Имя компьтера={0}; Ошибка={1};", Environment.MachineName, ex.Message);
                }
            }

            Logger.InfoFormat("Отправка логов терминала на сервер завершена. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Marks the command successful up front, lets DownloadFilmLogic do the work, and records a
        /// failure only when an exception is thrown. The status is then sent with a single direct
        /// client call rather than through SetCommandStatus and its retries.
        /// </summary>
        private void DownloadFilm(IUpdatesService client)
        {
            Logger.InfoFormat("Загрузка видео-ролика с сервера...  Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            if (this.command != null)
            {
                this.command.ExecutedTime = DateTime.UtcNow;
                this.command.ExecutedSuccess = true;
                this.command.ErrorMessage = null;
            }

            try
            {
                var logic = new DownloadFilmLogic(this.command, client);
                logic.Execute();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            Logger.InfoFormat("Загрузка видео-ролика с сервера завершена.  Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            if (this.command != null)
            {
                this.command.ExecutedTime = DateTime.UtcNow;
                Logger.InfoFormat("Отсылка статуса команды на сервер... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                client.SetCommandStatus(this.command);
                Logger.InfoFormat("Отсылка статуса команды на сервер успешна. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            }
        }

        /// <summary>
        /// Replaces the server address table with the list from the server, and a null list keeps
        /// the current table. ErrorMessage carries the record count even on success, because it is
        /// sent back as the command's report text.
        /// </summary>
        private void UpdateAddressTable(IUpdatesService client)
        {
            IDBServerAddressManager addressManager = DependencyManager.Resolve<IDBServerAddressManager>();
            Logger.Info("Обновление таблицы серверов...");

            try
            {
                var result = client.GetAddressTable();
                if (result != null)
                {
                    RemoteController.Logger.InfoFormat("Таблица серверов была получена. Количество записей: {0}", result.Count);
                    if (command != null)
                    {
                        this.command.ErrorMessage =
                            String.Format("Таблица серверов была получена. Количество записей: {0}", result.Count);
                    }

                    addressManager.RefreshAddressesList(result);
                }
                else
                {
                    Logger.Info("Таблица была получена как пустое значение. Обновление не будет произведено");
                    if (command != null)
                    {
                        this.command.ErrorMessage =
                            String.Format("Таблица серверов была получена как пустое значение. Обновление не будет произведено");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            string status = string.Empty;
            if (command != null)
            {
                // ExecutedSuccess is nullable, and an unset value is logged as an error.
                status = command.ExecutedSuccess.GetValueOrDefault() ? "успешно" : "ошибкой";
            }

            Logger.InfoFormat("Обновление таблицы серверов завершено {0}", status);
            this.SetCommandStatus(client);
        }

        private void UpdateBillAcceptInfos(IUpdatesService client)
        {
            // The fetch sits outside the try, so a network failure propagates through
            // ExecuteRequiredCommand to ExecuteAction. Only the database save is caught and
            // reported here.
            var dbBills = DependencyManager.Resolve<IDBBillsManager>();
            Logger.InfoFormat("Обновление списка принимаемых купюр... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            var billAcceptInfos = client.GetBillAcceptInfos();
            Logger.InfoFormat("Получено {0} определений принимаемых купюр", billAcceptInfos.SafeCount());
            try
            {
                Logger.Info("Сохраняем список принимаемых купюр в БД");
                // The report states the number the database manager returned for the saved
                // denominations.
                var saveCount = dbBills.UpdateBillAcceptInfos(billAcceptInfos);
                Logger.Info("Сохранение списка принимаемых купюр завершено");
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    command.ErrorMessage = string.Format("Сохранено определения для {0} номиналов",
                      saveCount);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }

            SetCommandStatus(client);
        }

        private ILanguageContext _languageContext;
        protected ILanguageContext LanguageContext
        {
            get
            {
                return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());
            }
        }

        /// <summary>
        /// Applies a JSON configuration from RawArgs. The language is set first; then the network,
        /// logger, validator, UI and printer sections are copied onto the live Settings. It then
        /// saves, reports success and requests a restart. Any exception, including a
        /// rejected language, is reported as a failure and skips the restart, while sections
        /// already copied stay in the in-memory settings.
        /// </summary>
        private void UpdateKioskConfiguration(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на обновление настроек терминала");

                var updateConfigurationCommand = JsonConvert.DeserializeObject<UpdateConfigurationCommand>(kioskCommand.RawArgs);

                if (null == updateConfigurationCommand)
                {
                    // A JSON null deserializes to null and is rejected here. The catch below turns
                    // the exception into a failure report.
                    throw new ArgumentNullException("Возникла проблема с параметрами команды. Обратитесь в службу поддержки CalleRen.");
                }

                //Изменяем язык интерфейса
                if (!string.IsNullOrEmpty(updateConfigurationCommand.UiConfiguration.Language))
                {
                    // The language is switched before any section is copied, so a culture that
                    // cannot be set aborts the command before any settings section changes.
                    this.SetLanguage(updateConfigurationCommand.UiConfiguration.Language, updateConfigurationCommand.UserId);
                }
                //Сетевые настройки.
                this.UpdateSettings<NetworkConfiguration, NetworkSettings>(updateConfigurationCommand.NetworkConfiguration, this.Settings.NetworkSettings);
                //Настройки журнала.
                UpdateSettings<LoggerConfiguration, LoggerSettings>(updateConfigurationCommand.LoggerConfiguration, this.Settings.LoggerSettings);
                //Настройки купюроприемника.
                UpdateSettings<ValidatorConfiguration, ValidatorSettings>(updateConfigurationCommand.ValidatorConfiguration, this.Settings.ValidatorSettings);
                //Настройки пользовательского интерфейса.
                UpdateSettings<UiConfiguration, UISettings>(updateConfigurationCommand.UiConfiguration, this.Settings.UISettings);

                //Принтеры
                var printerList = updateConfigurationCommand.PrintersConfiguration.Printers;
                // The printer list is detached before the reflection copy. Because the copy skips
                // null properties, the model list is never assigned to the settings' own
                // collection type; it is mapped separately below.
                updateConfigurationCommand.PrintersConfiguration.Printers = null;
                UpdateSettings<PrintersConfiguration, PrintersSettings>(updateConfigurationCommand.PrintersConfiguration, this.Settings.PrintersSettings);
                // A null or empty list keeps the current printers.
                if (printerList != null && printerList.Count > 0)
                {
                    this.Settings.PrintersSettings.Printers = MapToSettings(printerList);
                }

                // Saved before the status report, so a success report follows a stored
                // configuration.
                SettingsManager.Save();
                //Сообщаем серверу об успешном изменении.
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }

                // The second save runs under the lock on the shared SettingsManager.
                lock (SettingsManager)
                {
                    SettingsManager.Save();
                }
                RemoteController.Logger.InfoFormat("Перезагрузка ПО");

                DispatcherController.ShutdownDispatcher(ExitReason.Restart);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (null != command)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }

        }

        /// <summary>
        /// Maps each model printer with the AutoMapper map registered in the static constructor and
        /// wraps the results in a new ObservableCollection. The caller assigns this collection in
        /// place of the current one rather than merging the two.
        /// </summary>
        private ObservableCollection<Garvifen.Common.BusinessObjects.Printers.PrinterTypeSettings> MapToSettings(List<global::RemoteController.Model.PrinterTypeSettings> printerList)
        {
            return new ObservableCollection<Garvifen.Common.BusinessObjects.Printers.PrinterTypeSettings>(printerList.Select(printer => Mapper.Map<global::RemoteController.Model.PrinterTypeSettings, Garvifen.Common.BusinessObjects.Printers.PrinterTypeSettings>(printer)).ToList());
        }

        /// <summary>
        /// Returns at once when the requested name already matches the UI setting, ignoring case.
        /// Otherwise it asks LanguageContext to switch and compares the resulting culture name:
        /// "en-us" passes if the context ends on "en-US", while any other resulting culture throws
        /// an ArgumentException. userId is only logged.
        /// </summary>
        private void SetLanguage(string cultureInfo, int? userId)
        {
            RemoteController.Logger.InfoFormat("Обновление параметра Language на {0} пользователем {1}", cultureInfo, userId);
            if (string.Equals(this.Settings.UISettings.Language, cultureInfo, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            this.LanguageContext.ChangeLanguage(cultureInfo);

            if (this.LanguageContext.Culture.Name.ToUpper() != cultureInfo.ToUpper())
            {
                throw new ArgumentException(string.Format("Не удалось изменть язык. Попытка установить неверное значение: <{0}> которое является недопустимым для данного терминала", cultureInfo));
            }
        }

        /// <summary>
        /// Copies every non-null public property of the server object onto the local property with
        /// the same name, compared ignoring case. Null means keep the local value, but non-nullable
        /// value types are never null and so always overwrite. If the local type has no such
        /// property, First throws InvalidOperationException, and SetValue throws on a type
        /// mismatch; either one aborts the calling command.
        /// </summary>
        private void UpdateSettings<T1, T2>(T1 serverConfiguration, T2 localConfiguration)
        {
            PropertyInfo[] serverProperties = serverConfiguration.GetType().GetProperties();
            PropertyInfo[] localProperties = localConfiguration.GetType().GetProperties();

            foreach (var serverProperty in serverProperties)
            {
                var value = serverProperty.GetValue(serverConfiguration, null);
                if (null == value)
                {
                    continue;
                }

                var localProperty = localProperties.First(lp => lp.Name.Equals(serverProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                localProperty.SetValue(localConfiguration, value, null);
            }
        }

        /// <summary>
        /// Reads user_id and enable_route from RawArgs, stores the flag in the database config and
        /// in NetworkSettings, saves, reports success and then requests a restart.
        /// Convert.ToBoolean accepts "true" or "false" in any case, returns false for a null string
        /// and throws FormatException for anything else, which is then reported as a failure.
        /// </summary>
        private void UpdateEnableRoute(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                RemoteController.Logger.InfoFormat("Выполнение команды на обновление параметра EnableRoute");

                var args = new KioskArguments(kioskCommand.RawArgs);
                int userId = ConverterHelper.ToInt(args["user_id"]);
                bool enableRoute = Convert.ToBoolean(args["enable_route"]);

                // The database entry records which user made the change, alongside the new value.
                this.SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.EnableRoute, enableRoute.ToString(),
                  userId);
                this.Settings.NetworkSettings.EnableRouteUpdating = enableRoute;

                SettingsManager.Save();

                //Сообщаем серверу об успешном изменении режима роутера.
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }

                RemoteController.Logger.InfoFormat("Обновление параметра EnableRoute на {0} пользователем {1}", enableRoute, userId);
                RemoteController.Logger.InfoFormat("Перезагрузка ПО");

                DispatcherController.ShutdownDispatcher(ExitReason.Restart);
            }
            catch (Exception ex)
            {
                RemoteController.Logger.Error(ex.Message);
                if (null != command)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }
        }
        /// <summary>
        /// On a non-null list it stores the properties, raises KioskPropertiesUpdated, reports the
        /// command and requests a restart. A null list leaves the stored properties untouched and is
        /// reported with a message. A failure before the report is reported as the command's
        /// status; one in the restart request after it is only logged.
        /// </summary>
        private void UpdateKioskProperties(IUpdatesService client)
        {
            IDBKioskData dbKioskData = DependencyManager.Resolve<IDBKioskData>();
            var statusSent = false;

            try
            {
                Logger.InfoFormat("Получение свойств терминала с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                var kioskPropertiesList = client.GetKioskInfoList();
                if (kioskPropertiesList != null)
                {
                    Logger.InfoFormat("Свойства терминала получены с сервера");
                    dbKioskData.UpdateKioskProperties(kioskPropertiesList);
                    if (this.callEventsAsync)
                    {
                        this.asyncOperation.Post(this.kioskPropertiesUpdatedCallback, null);
                    }
                    else
                    {
                        this.OnKioskPropertiesUpdated();
                    }

                    SetCommandStatus(client);
                    statusSent = true;

                    DispatcherController.ShutdownDispatcher(ExitReason.Restart);
                }
                else
                {
                    Logger.Info("Свойства терминала не получены с сервера");
                    if (this.command != null)
                    {
                        this.command.ErrorMessage = "Свойства терминала не получены с сервера";
                    }
                    SetCommandStatus(client);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    if (!statusSent)
                        SetCommandStatus(client);
                }
            }
        }


        /// <summary>
        /// Unpacks one compressed batch of language entries with ArchiverSerializer.
        /// </summary>
        private ServicePageLangParam[] UnzipLanguages(byte[] zippedLanguages)
        {
            return ArchiverSerializer.ExtractObject<ServicePageLangParam[]>(zippedLanguages);
        }

        /// <summary>
        /// Pages through the server's default language entries by LangDictID. lastId starts at 0
        /// and after each batch becomes that batch's largest ID; for example, IDs 1 to 200 give
        /// 200, and the next request starts from there. The loop ends at the first batch that
        /// IsEmpty reports as empty, and the collected set goes to the database manager in one
        /// call.
        /// </summary>
        private void UpdateLanguages(IUpdatesService client)
        {
            Logger.Info("Получение языков по умолчанию с сервера.");

            IDBLanguageManager dbLangManager = DependencyManager.Resolve<IDBLanguageManager>();
            try
            {
                var lastId = 0;
                ServicePageLangParam[] languages;
                var result = new List<ServicePageLangParam>();
                while (
                    !(languages = this.UnzipLanguages(client.GetLanguagesBatchZip(lastId))).IsEmpty())
                {
                    // The largest LangDictID in this batch decides where the next page request
                    // starts.
                    lastId = languages.Max(o => o.LangDictID);

                    Logger.InfoFormat("Получено {0} языков, мин ID {1}, макс. ID {2}", 
                        languages.Length,
                        languages.Min(o => o.LangDictID), 
                        lastId);
                    
                    result.AddRange(languages);
                }

                Logger.InfoFormat("С сервера получено {0} языков по умолчанию", result.Count);
                if (this.command != null)
                {
                    this.command.ErrorMessage = string.Format("С сервера получено {0} языков по умолчанию", result.Count);
                }

                dbLangManager.UpdateLanguages(result);

                // The event is raised only after the database update has returned without an
                // error.
                if (this.callEventsAsync)
                {
                    this.asyncOperation.Post(this.languagesUpdatedCallback, null);
                }
                else
                {
                    this.OnLanguagesUpdated();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            Logger.InfoFormat("Обновление таблицы языков завершено");

            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Загрузка плейлиста.
        /// </summary>
        /// <param name="client"></param>
        private void UpdatePlayList(IUpdatesService client)
        {
            // The fetch sits outside the try, so a transport failure propagates to ExecuteAction.
            // A null list is reported as empty, and only the database update and event are caught
            // here.
            IDBAdvertisementManager advertisementManager = DependencyManager.Resolve<IDBAdvertisementManager>();
            Logger.InfoFormat("Обновление списка файлов воспроизведения с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            List<string> playList = client.GetPlayList();

            if (playList != null)
            {
                Logger.InfoFormat("Количество полученных файлов воспроизведения: {0}", playList.Count);
                if (this.command != null)
                {
                    this.command.ErrorMessage = string.Format("Количество полученных файлов воспроизведения: {0}", playList.Count);
                }

                try
                {
                    advertisementManager.UpdatePlayList(playList);

                    if (this.callEventsAsync)
                    {
                        this.asyncOperation.Post(this.playListUpdatedCallback, null);
                    }
                    else
                    {
                        this.OnPlayListUpdated();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);

                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = false;
                        this.command.ErrorMessage = ex.Message;
                    }
                }
            }
            else
            {
                Logger.Info("Полученный с сервера список воспроизведения пуст");
                if (this.command != null)
                {
                    this.command.ErrorMessage = string.Format("Полученный с сервера список воспроизведения пуст");
                }
            }
            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Synchronizes the service catalogue with the server by hash. It downloads the zipped hash
        /// list, deletes local services the server no longer lists, and re-downloads services that
        /// are new or whose hash changed, checking that each one's multimedia files are present. It
        /// then retries the file downloads for every service still marked invalid. Progress is
        /// announced in batches and once more at the end with the full-update flag, and the counts
        /// go back to the server as the command's report.
        /// </summary>
        private void UpdateServices(IUpdatesService client)
        {
            var serviceManager = DependencyManager.Resolve<IDBServiceManager>();
            var multimediaManager = DependencyManager.Resolve<IDBMultimediaManager>();

            Logger.InfoFormat("Получение хешей сервисов и комиссий с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            var hashList = client.GetServicesInfoHashZip();
            // The hash list is unpacked with ArchiverSerializer. A null result skips everything
            // except the final status report and event.
            var result = new ArchiverSerializer<List<ServiceInfoHash>>().ExtractObject(hashList);

            int successCount = 0;
            int errorCount = 0;
            int fullDownloadCount = 0;
            int imageCount = 0;
            int errorLoadImageCount = 0;
            bool isSuccess = true;

            int fetchedServiceCount = 0;

            if (result != null)
            {
                Logger.InfoFormat("С сервера получены хеши для {0} сервисов", result.Count);

                int numberOfServicesToDownload = result.Count;

                Logger.Info("Получение списка сервисов, которые нужно загрузить с сервера...");
                var dictionaryInServices = serviceManager.ExistingServices;

                //Выполняет чистку неактуальных сервисов.
                var serviceIdForDelete = dictionaryInServices.Select(x => x.Key).Except(result.Select(x => x.ServiceId)).ToList();
                // Removes every locally stored service whose ID is absent from the server list.
                // For example, local IDs {1,2,3} against server IDs {2,3,4} delete service 1.
                foreach (var id in serviceIdForDelete)
                {
                    serviceManager.DeleteServiceInfoById(id);
                }

                //Счетчик обновленных сервисов для отправки сигнала об обновлении после каждой их части.
                int servicesUpdatedCount = 50;

                // servicesUpdatedCount starts at 50, so the first valid service raises it to 51
                // and posts an update event at once. After that, one event is posted for every 51
                // valid services.
                if (result.Count != 0)
                {
                    //Выполняет обновление тех сервисов, хеши которых изменились.
                    this.TriggerServicesPage();

                    Logger.InfoFormat("Обнаружено {0} сервисов требующих обновления", result.Count);

                    foreach (var serviceInfoHash in result)
                    {
                        try
                        {
                            Logger.InfoFormat("Получение сервиса №{0} и его комиссий с сервера... Обьем трафика до начала операции: {1}", serviceInfoHash.ServiceId, this.ConnectionManager.CurrentInterfaceTrafficUsage);

                            // A service absent locally yields the default pair and, like a changed
                            // hash, is downloaded. A service with an unchanged hash is skipped
                            // without a server call.
                            var localServiceHash = dictionaryInServices.FirstOrDefault(x => x.Key == serviceInfoHash.ServiceId);

                            if (localServiceHash.Equals(default(KeyValuePair<int, string>)) || serviceInfoHash.ServiceHash != localServiceHash.Value)
                            {
                                var serviceInfo = client.GetServicesInfoItemZip(serviceInfoHash.ServiceId);

                                // A null item is skipped and is not counted as either a success or
                                // an error.
                                if (serviceInfo == null)
                                {
                                    continue;
                                }

                                Logger.Info(string.Format("Удаляем сервис {0}", serviceInfoHash.ServiceId));
                                // The local record is replaced: delete by ID, store the
                                // decompressed service with the server hash, then store its button
                                // info.
                                serviceManager.DeleteServiceInfoById(serviceInfoHash.ServiceId);

                                ServiceInfo service = ArchiverSerializer.ExtractObject<ServiceInfo>(serviceInfo);
                                serviceManager.UpdateServicesInfo(service, serviceInfoHash.ServiceHash);
                                serviceManager.UpdateButtonsInfo(service.ButtonInfo);
                                // Only services whose multimedia files all check out count toward
                                // the batched update event.
                                if (this.ValidateIntegrity(service.Service.ServiceID, serviceManager, multimediaManager))
                                {
                                    servicesUpdatedCount++;

                                    if (servicesUpdatedCount > 50)
                                    {
                                        this.PostServicesUpdated();
                                        servicesUpdatedCount = 0;
                                    }
                                }

                                Logger.InfoFormat("Получение сервиса №{0} и его комиссий с сервера завершено. Обьем трафика после завершения операции: {1}", serviceInfoHash.ServiceId, this.ConnectionManager.CurrentInterfaceTrafficUsage);
                                successCount++;
                            }
                        }
                        catch (CommunicationObjectFaultedException exc)
                        {
                            // Connection faults and timeouts count in errorCount. Any other error
                            // counts in fetchedServiceCount, reported as services not loaded. In
                            // every case the loop moves on to the next service.
                            errorCount++;
                            isSuccess = false;
                            Logger.Error("CommunicationObjectFaultedException: " + exc.Message);
                            Logger.Error(exc);
                        }
                        catch (TimeoutException exc)
                        {
                            errorCount++;
                            isSuccess = false;
                            Logger.Error("TimeoutException: " + exc.Message);
                            Logger.Error(exc);
                        }
                        catch (Exception exc)
                        {
                            isSuccess = false;
                            fetchedServiceCount++;
                            Logger.Error(exc);
                        }
                    }
                }
                else
                {
                    Logger.Info("На сервере не обнаружены сервисы требующие обновления");
                }


                // Reset to 50 so the repair pass also posts an event after its first valid
                // service.
                servicesUpdatedCount = 50;

                // Services stored as not valid, including services just updated whose files were
                // missing, get their multimedia downloaded here.
                var notValidServices = serviceManager.NotValidServicesList;

                //Выполняет обновление сервисов находящихся в состоянии невалидного. И если не требует обновления файлы дополнительно. То выполняется повторная валидация.
                if (notValidServices.Count > 0)
                {
                    this.TriggerServicesPage();
                    foreach (var serviceId in notValidServices)
                    {
                        Logger.InfoFormat("Загрузка файлов для сервиса {0} с FTP... Обьем трафика до начала операции: {1}", serviceId, this.ConnectionManager.CurrentInterfaceTrafficUsage);
                        try
                        {
                            // BeginDownload returns the number of files it downloaded. The service
                            // is marked valid once the call returns without an exception, even
                            // when nothing needed downloading. For example, three services needing
                            // 2, 0 and 5 files give fullDownloadCount 2 and imageCount 7.
                            var count = this.MultimediaDownloader.BeginDownload(
                              multimediaManager.MultimediasForService(serviceId));

                            if (count != 0)
                            {
                                fullDownloadCount++;
                            }

                            imageCount += count;

                            Logger.InfoFormat(string.Format("Сервис {0} является валидным, integrity_data = 1", serviceId));
                            serviceManager.UpdateServiceIntegrity(serviceId, true);

                            servicesUpdatedCount++;
                            if (servicesUpdatedCount > 50)
                            {
                                this.PostServicesUpdated();
                                servicesUpdatedCount = 0;
                            }
                        }
                        catch (CommunicationObjectFaultedException exc)
                        {
                            errorCount++;
                            isSuccess = false;
                            Logger.InfoFormat(string.Format("Сервис {0} является невалидным, integrity_data = 0", serviceId));
                            Logger.Error("Не удалось загрузить файл. CommunicationObjectFaultedException: " + exc.Message);
                        }
                        catch (TimeoutException exc)
                        {
                            errorCount++;
                            isSuccess = false;
                            Logger.InfoFormat(string.Format("Не удалось загрузить файл. Сервис {0} является невалидным, integrity_data = 0", serviceId));
                            Logger.Error("TimeoutException: " + exc.Message);
                        }
                        catch (Exception exc)
                        {
                            errorCount++;
                            isSuccess = false;
                            Logger.Error(exc.Message, exc);
                            Logger.InfoFormat(string.Format("Не удалось загрузить файл. Сервис {0} является невалидным, integrity_data = 0", serviceId));
                        }

                        Logger.InfoFormat("Загрузка файлов для сервиса {0} с FTP завершена. Обьем трафика после завершения операции: {1}", serviceId, this.ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                }

                Logger.Info(string.Format("Успешно обновленно {0} сервисов", successCount));

                if (command != null)
                {
                    command.ExecutedSuccess = isSuccess;

                    // ErrorMessage is rebuilt as a multi-line report, each line appearing only
                    // when its count is above zero.
                    command.ErrorMessage = string.Empty;
                    command.ErrorMessage += numberOfServicesToDownload > 0 ? string.Format("Количество сервисов в профиле терминала: {0}\r\n", numberOfServicesToDownload) : "";
                    command.ErrorMessage += successCount > 0 ? string.Format("Успешно загруженных сервисов: {0}\r\n", successCount) : "";
                    command.ErrorMessage += fetchedServiceCount > 0 ? string.Format("Количество сервисов не загруженных из-за ошибки: {0}\r\n", fetchedServiceCount) : "";
                    command.ErrorMessage += fullDownloadCount > 0 ? string.Format("Количество сервисов по которым загружены дополнительные файлы: {0}. Загружено {1} файлов\r\n", fullDownloadCount, imageCount) : "";
                    command.ErrorMessage += errorCount > 0 ? string.Format("Количество сервисов по которым загрузка файлов завершилась ошибкой: {0}\r\n", errorCount) : "";
                }
            }
            else
            {
                Logger.Info("Параметры сервисов не получены с сервера");
            }

            // The status is sent before the final full-update event is posted.
            this.SetCommandStatus(client);
            this.PostServicesUpdated(true);
        }

        /// <summary>
        /// Returns true, and marks the service valid, only when it has at least one multimedia
        /// entry and every entry passes CheckOnImageExisting. A service with no multimedia returns
        /// false and its stored flag is left as it is.
        /// </summary>
        private bool ValidateIntegrity(int serviceID, IDBServiceManager serviceManager, IDBMultimediaManager multimediaManager)
        {
            var mutilmedia = multimediaManager.MultimediasForService(serviceID);

            if (mutilmedia == null || mutilmedia.Count == 0)
            {
                return false;
            }

            // !Any(not existing) means all entries exist; the check stops at the first missing or
            // mismatched file.
            if (!mutilmedia.Any(o => !this.CheckOnImageExisting(o)))
            {
                Logger.InfoFormat(string.Format("Сервис {0} является валидным, integrity_data = 1", serviceID));
                serviceManager.UpdateServiceIntegrity(serviceID, true);
                return true;
            }

            Logger.InfoFormat(string.Format("Сервис {0} является невалидным, integrity_data = 0", serviceID));
            return false;

        }

        #region Update TriggerСontrol

        /// <summary>
        /// needFullUpdate travels boxed as the Post state and is read back by
        /// ServicesUpdatedCallback.
        /// </summary>
        private void PostServicesUpdated(bool needFullUpdate = false)
        {
            if (this.callEventsAsync)
            {
                this.asyncOperation.Post(this.servicesUpdatedCallback, needFullUpdate);
            }
            else
            {
                this.OnServicesUpdated(needFullUpdate);
            }
        }

        /// <summary>
        /// Raises EnableReceivePayments when the last server verdict allowed payments, without
        /// changing ReceivePaymentsEnabled. UpdateServices calls it before each of its download
        /// passes.
        /// </summary>
        private void TriggerServicesPage()
        {
            if (this.serverAllowReceivePayments)
            {
                if (this.callEventsAsync)
                {
                    this.asyncOperation.Post(this.enableReceivePaymentsCallback, null);
                }
                else
                {
                    this.OnEnableReceivePayments();
                }
            }
        }

        /// <summary>
        /// Confirms a file by its MD5 at LocalPath. When LocalPath is missing, it searches the
        /// working-directory tree for files of the same name, and the first one whose hash matches
        /// is copied over LocalPath and checked again. A file that exists at LocalPath but has the
        /// wrong hash returns false at once, because the search runs only for a missing file.
        /// </summary>
        private bool CheckOnImageExisting(Multimedia media)
        {
            // Файлов с одинаковыми именами может быть много, поэтому ищем во всех каталогах.
            List<string> findMediaFiles = null;
            if (!File.Exists(media.LocalPath))
            {
                // The search is recursive from Environment.CurrentDirectory. MultimediaName is
                // used as a search pattern, and the Where keeps only exact name matches among the
                // results.
                findMediaFiles =
                    Directory.GetFiles(Environment.CurrentDirectory, media.MultimediaName, SearchOption.AllDirectories).Where(
                      o => new FileInfo(o).Exists && (new FileInfo(o).Name == media.MultimediaName)).ToList();
            }

            if (CheckMD5(media.LocalPath, media.MultimediaMd5))
            {
                return true;
            }

            var workPath = findMediaFiles != null
                             ? findMediaFiles.FirstOrDefault(o => CheckMD5(o, media.MultimediaMd5))
                             : null;

            if (workPath != null)
            {
                try
                {
                    // Overwriting is allowed, and any copy error yields false instead of an
                    // exception.
                    File.Copy(workPath, media.LocalPath, true);
                    return CheckMD5(media.LocalPath, media.MultimediaMd5);
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Hashes the file and compares the lower-case hex string with the expected value using
        /// ordinal, case-sensitive equality, so an expected hash in upper case does not match. Any
        /// error, such as a missing file or a null expected hash, gives false.
        /// </summary>
        private bool CheckMD5(string path, string hash)
        {
            try
            {
                byte[] check;
                using (var stream = new FileStream(path, FileMode.Open))
                    check = MD5.Create().ComputeHash(stream);

                var result = new StringBuilder();
                foreach (var t in check)
                {
                    // "x2" writes each byte as two lower-case hex digits, giving a 32-character
                    // string for an MD5 hash.
                    result.Append(t.ToString("x2"));
                }

                return hash.Equals(result.ToString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Обновление ПО.
        /// </summary>
        /// <param name="client"></param>
        private bool UpdateSoftware(IUpdatesService client)
        {
            // The return value tells ExecuteServerCommands to stop fetching commands. It is true
            // only when an update was installed.
            bool retVal = false;
            Logger.InfoFormat("Проверка обновления программного обеспечения... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            
            if (this.command != null)
            {
                this.command.ExecutedSuccess = true;
                this.command.ErrorMessage = null;
            }

            try
            {
                // Only ClickOnce-deployed runs can update. Otherwise the command fails with an
                // explanatory message.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
                    var currentVersion = deployment.CurrentVersion.ToString();
                    // CheckForDetailedUpdate queries the deployment's update location. Update then
                    // downloads and installs the new version, which is used once the application
                    // restarts.
                    UpdateCheckInfo info = deployment.CheckForDetailedUpdate();

                    if (info.UpdateAvailable)
                    {
                        var availableVersion = info.AvailableVersion.ToString();
                        Logger.InfoFormat("Доступно обновление. Версия: {0}", availableVersion);
                        
                        Logger.Info("Установка обновления....");
                        deployment.Update();
                        Logger.Info("Установка обновления завершена");
                        
                        if (this.command != null)
                        {
                            this.command.ErrorMessage = string.Format("Обновление ПО терминала с версии {0} по версию {1} выполненно успешно", currentVersion, availableVersion);
                        }
                        
                        retVal = true;
                    }
                    else
                    {
                        Logger.Info("Новое обновление отсутствует");
                    }
                }
                else
                {
                    Logger.Warn("Данное приложение не является приложением ClickOnce");
                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = false;
                        this.command.ErrorMessage = "Данное приложение не является приложением ClickOnce";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }
            Logger.InfoFormat("Проверка обновления программного обеспечения завершена. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);

            // The status is sent before the restart request, so the report with the version change
            // text reaches the server first.
            this.SetCommandStatus(client);

            if (retVal)
            {
                DispatcherController.ShutdownDispatcher(ExitReason.Restart);
            }

            return retVal;
        }

        #region StatisticsFunctions
        #region Обновление профиля статистики с сервера

        /// <summary>
        /// Fetches the statistics types, stores them and raises StatisticsTypeUpdated. A null list
        /// is reported in ErrorMessage without changing the table, and every path ends with a
        /// status report.
        /// </summary>
        private void UpdateStatisticsTypes(IUpdatesService client)
        {
            var dbStatisticManager = DependencyManager.Resolve<IDBStatisticManager>();
            if (command != null)
            {
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }
            Logger.Info("Обновление данных типов статистики (statistic type) с сервера...");

            try
            {
                // The server call is inside the try, so a network error here is reported as a
                // failed command instead of propagating.
                var statisticsTypes = client.GetStatisticsTypes();

                if (statisticsTypes != null)
                {
                    Logger.InfoFormat("Получено с сервера {0} типов статистик", statisticsTypes.Count);
                    if (command != null)
                    {
                        command.ErrorMessage = string.Format("Получено с сервера {0} типов статистики", statisticsTypes.Count);
                    }

                    Logger.Info("Обновляем таблицу...");
                    dbStatisticManager.UpdateStatisticsTypes(statisticsTypes);
                    Logger.Info("Таблица была обновлена");

                    if (this.callEventsAsync)
                    {
                        this.asyncOperation.Post(this.statisticsTypesCallback, null);
                    }
                    else
                    {
                        this.OnStatisticsTypesUpdated();
                    }
                }
                else
                {
                    Logger.Info("Параметры типов статистик не получены с сервера");
                    if (command != null)
                    {
                        command.ErrorMessage = string.Format("Параметры типов статистик не получены с сервера");
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }
            SetCommandStatus(client);
        }

        #endregion

        #endregion

        #region Опросы
        /// <summary>
        /// Fetches the survey profiles and the profile-question links first. When the link list is
        /// empty, both local survey tables are cleared, the status is sent and the method returns.
        /// Otherwise it fetches the questions and stores all three lists in one database call.
        /// </summary>
        void UpdateSurvey(IUpdatesService client)
        {
            var dbSurveyManager = DependencyManager.Resolve<IDBSurveyManager>();
            Logger.InfoFormat("Обновление списка профилей... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            List<SurveyProfiles> retValSurveyProfile = client.GetSurveyProfile();

            Logger.InfoFormat("Обновление списка профилей... Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            List<SurveyProfileQuestion> retValSurveyProfileQuestions = client.GetSurveyProfileQuestions();

            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            
            // The emptiness of the profile-question links alone decides between clearing and
            // updating, whatever the profile list holds.
            if (retValSurveyProfileQuestions.IsEmpty())
            {
                RemoteController.Logger.Info("Полученный список профилей пуст");
                dbSurveyManager.ClearSurveyProfiles();
                dbSurveyManager.ClearSurveyQuestions();
                SetCommandStatus(client);
                return;
            }
            else
            {
                Logger.InfoFormat("Обновление списка вопросов... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                List<SurveyQuestion> retValSurveyQuestion = client.GetSurveyQuestions();

                Logger.InfoFormat("Обновление списка вопросов... Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
                Logger.InfoFormat("Получено {0} вопросов", retValSurveyQuestion.Count);
                try
                {
                    dbSurveyManager.UpdateSurveyProfile(retValSurveyProfile, retValSurveyQuestion, retValSurveyProfileQuestions);
                    Logger.Info("Сохранение вопросов завершено");
                    if (command != null)
                    {
                        command.ExecutedSuccess = true;
                        command.ErrorMessage = string.Format("Вопросы успешно сохранены ({0} шт.)", retValSurveyQuestion.Count);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    if (command != null)
                    {
                        command.ExecutedSuccess = false;
                        command.ErrorMessage = ex.Message;
                    }
                }
            }
            SetCommandStatus(client);
        }

        #endregion

        /// Реализация свойства <see cref="IInitializable.InitPriority"/>.
        public InitializePriority InitPriority
        {
            get
            {
                // Places this module in the RemoteController slot of the IInitializable start
                // order.
                return InitializePriority.RemoteController;
            }
        }

        /// <summary>
        /// Fetches the zipped user list, stores it and raises UsersUpdated. The fetch and unpacking
        /// sit outside the try, so their failures propagate to the caller. A null list is reported
        /// in ErrorMessage without changing the stored users.
        /// </summary>
        private void UpdateUsers(IUpdatesService client)
        {
            var serviceUsersManager = DependencyManager.Resolve<IDBUserManager>();
            Logger.InfoFormat("Получение списка пользователей с сервера... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            
            var serviceUsersZip = client.GetUsersZip();
            var serviceUsers = new ArchiverSerializer<List<User>>().ExtractObject(serviceUsersZip);

            Logger.InfoFormat("Получение списка пользователей с сервера завершено. Обьем трафика после завершения операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            if (command != null)
            {
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }
            if (serviceUsers != null)
            {
                RemoteController.Logger.InfoFormat("Получено с сервера {0} пользователей", serviceUsers.Count);
                if (command != null)
                {
                    command.ErrorMessage = string.Format("Получено с сервера {0} пользователей", serviceUsers.Count);
                }

                try
                {
                    // The event is raised only when the database update returns without an error.
                    serviceUsersManager.UpdateUsers(serviceUsers);

                    if (this.callEventsAsync)
                    {
                        this.asyncOperation.Post(this.usersUpdatedCallback, null);
                    }
                    else
                    {
                        this.OnUsersUpdated();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    if (command != null)
                    {
                        command.ExecutedSuccess = false;
                        command.ErrorMessage = ex.Message;
                    }
                }
            }
            else
            {
                RemoteController.Logger.Info("Список пользователей не получен с сервера");
                if (command != null)
                {
                    command.ErrorMessage = "Список пользователей не получен с сервера";
                }
            }

            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Clears the request cache table and reports the outcome. A failure is recorded in the
        /// command before the status is sent.
        /// </summary>
        private void ClearCachedRequests(IUpdatesService client)
        {
            var requestCacheManager = DependencyManager.Resolve<IDBRequestCacheManager>();
            Logger.Info("Очистка таблицы кешей запросов...");

            try
            {
                // Clears the whole request cache table in one call.
                requestCacheManager.ClearCachedRequests();
                this.command.ExecutedSuccess = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            Logger.InfoFormat("Очистка таблицы кешей запросов завершена");
            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Writes a SoftwareAuthorizationUnlocked security event whose data is the duration argument
        /// exactly as received. That log entry is what records the unlock here, and the status goes
        /// out after it.
        /// </summary>
        private void DisableAuthorizationLock(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на разблокировку терминала");
                string duration = new KioskArguments(kioskCommand.RawArgs)["duration"];
                DependencyManager.Resolve<IDBEventManager>().AddToEventLog(EventSource.Security, EventCode.SoftwareAuthorizationUnlocked, duration);

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = true;
                    this.SetCommandStatus(client);
                }

                Logger.InfoFormat("Разблокировка авторизации на <{0}> мин.", duration);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    this.SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Creates the firewall manager COM object from its ProgID, logs whether the current
        /// profile's firewall is on, and turns it on regardless of that value. user_id is only
        /// logged. GetTypeFromProgID with throwOnError false returns null for an unknown ProgID,
        /// and the resulting exception is reported like any other failure.
        /// </summary>
        private void EnableFirewall(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                int userId = ConverterHelper.ToInt(new KioskArguments(kioskCommand.RawArgs)["user_id"]);
                Logger.InfoFormat("Выполнение команды на включение Firewall пользователем {0}", userId);

                var firewallManager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", false));
                bool firewallEnabled = firewallManager.LocalPolicy.CurrentProfile.FirewallEnabled;
                Logger.InfoFormat("Текущее значение Firewall Enabled = {0}", firewallEnabled);
                firewallManager.LocalPolicy.CurrentProfile.FirewallEnabled = true;

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = true;
                    this.SetCommandStatus(client);
                }

                Logger.InfoFormat("Firewall успешно включен.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    this.SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Toggles the stored VirtualPortSecurity value: "True" becomes "False", "False" becomes
        /// "True", and a missing or empty value is stored as "False". A value that
        /// Convert.ToBoolean cannot parse throws FormatException, and the command is reported as
        /// failed.
        /// </summary>
        private void UpdateVirtualPortSecurity(IUpdatesService client)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на обновление безопасности работы с портами");
                string currentValue = this.SettingDbConfig.GetConfigValue(KioskConfigParameters.VirtualPortSecurity);
                if (string.IsNullOrEmpty(currentValue))
                {
                    this.SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.VirtualPortSecurity, "False", null);
                }
                else
                {
                    bool portSecurityEnabled = Convert.ToBoolean(currentValue);
                    this.SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.VirtualPortSecurity, (!portSecurityEnabled).ToString(), null);
                }

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = true;
                    this.SetCommandStatus(client);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    this.SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Fetches the banner list, downloads the images whose files fail their MD5 check, saves
        /// the list and reports counts. The fetch is outside the try, and a null list is only
        /// reported as empty.
        /// </summary>
        private void DownloadBanners(IUpdatesService client)
        {
            Logger.InfoFormat("Загрузка баннеров... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            List<Banner> banners = client.GetBannerList();
            var bannerManager = DependencyManager.Resolve<IDBBannerManager>();

            if (banners != null)
            {
                Logger.InfoFormat("Количество полученных баннеров для закачки: {0}", banners.Count);
                try
                {
                    // Only banners that have an image with an invalid MD5 are downloaded. For
                    // example, 10 banners of which 3 need files, all downloaded, give "3"
                    // downloaded and "7" not needing download.
                    var bannersToDownload = banners.Where(o => o.Image != null && !o.Image.IsMD5Valid).ToArray();
                    int downloadedCount = 0;
                    if (bannersToDownload.Length != 0)
                    {
                        downloadedCount = this.MultimediaDownloader.BeginDownload(bannersToDownload.Select(o => o.Image).ToList());
                    }

                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = true;
                        this.command.ErrorMessage = string.Format("Успешно загружено {0} файлов, в загрузке не нуждаются {1} файлов", downloadedCount, banners.Count - bannersToDownload.Length);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = false;
                        this.command.ErrorMessage = ex.Message;
                    }
                }

                // The banner list is saved even when the download failed. A save error then
                // replaces the download error in the message.
                try
                {
                    Logger.Info("Сохраняем баннеры в БД");
                    bannerManager.UpdateBanners(banners);
                    Logger.Info("Баннеры успешно сохранены в БД");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = false;
                        this.command.ErrorMessage = ex.Message;
                    }
                }
            }
            else
            {
                Logger.Info("Полученный список баннеров пуст");
                if (this.command != null)
                {
                    this.command.ErrorMessage = string.Format("Полученный список баннеров пуст");
                }
            }

            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Stores the zipped map, then unpacks it and downloads the map image only when its MD5
        /// check fails. The result of that download is only logged and does not change the
        /// command's outcome.
        /// </summary>
        private void UpdateLocationMap(IUpdatesService client)
        {
            var kioskDataManager = DependencyManager.Resolve<IDBKioskData>();
            Logger.InfoFormat("Обновление карты терминалов начато");

            try
            {
                byte[] mapZip = client.GetKioskMapZip();
                if (mapZip != null)
                {
                    kioskDataManager.SetMapData(mapZip);
                    this.command.ExecutedSuccess = true;
                }

                KioskMap map = new ArchiverSerializer<KioskMap>().ExtractObject(mapZip);
                if (!map.Image.IsMD5Valid)
                {
                    Logger.Info("Загрузка изображения карты");
                    var mapImages = new List<Multimedia> { map.Image };
                    int downloadedCount = this.MultimediaDownloader.BeginDownload(mapImages);
                    Logger.Info(downloadedCount == 1 ? "Карта успешно загружена" : "Карта не загружена");
                }
                else
                {
                    Logger.Info("Загрузка изображения карты не нужна. Изображения идентичны.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            Logger.Info("Обновление карты терминалов закончено");
            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Delegates to ExecuteQueryLogic with the current command and client. Failures are
        /// recorded with the machine name, and then the status is sent.
        /// </summary>
        private void ExecuteQuery(IUpdatesService client)
        {
            Logger.Info("Подготовка к выполнению запроса");

            try
            {
                var queryLogic = new ExecuteQueryLogic(this.command, client);
                queryLogic.Execute();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Logger.Error(ex.Message, ex.InnerException);

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage =
                        string.Format("Имя компьтера={0}; Ошибка={1};", Environment.MachineName, ex.Message);
                }
            }

            this.SetCommandStatus(client);
        }

        /// <summary>
        /// Re-registers the kiosk. It sends the kiosk ID, user ID, previous certificate serial,
        /// Windows key and the HDD and bill acceptor serials, imports the returned PFX and logs the
        /// change. It then reports success, re-keys the database with the new certificate and
        /// requests a restart.
        /// </summary>
        private void GenerateCertificate(IUpdatesService client, KioskCommand kioskCommand)
        {
            Logger.InfoFormat("Перерегистрация в системе... Обьем трафика до начала операции: {0}", this.ConnectionManager.CurrentInterfaceTrafficUsage);
            var eventManager = DependencyManager.Resolve<IDBEventManager>();
            var cashValidator = DependencyManager.Resolve<ICashValidator>();
            var dbManager = DependencyManager.Resolve<IDBManager>();

            try
            {
                var args = new KioskArguments(kioskCommand.RawArgs);
                int userId = ConverterHelper.ToInt(args["user_id"]);
                string kioskId = args["kiosk_id"];
                string previousCertificateSerial = Garvifen.Terminal.Modules.Certificates.Current.SerialNumber;
                string windowsSerial = Win32Helper.WindowsProductKey;

                // Without a bill acceptor, the request is refused before the server is contacted.
                if (cashValidator == null)
                {
                    Logger.InfoFormat("Перерегистрация невозможна. Купюрник не найден.");
                    if (this.command != null)
                    {
                        this.command.ErrorMessage = "Перерегистрация невозможна. Купюрник не найден.";
                        this.command.ExecutedSuccess = false;
                        this.SetCommandStatus(client);
                    }
                    return;
                }

                // Null serials become empty strings, and both values are trimmed before they are
                // sent.
                string hddSerialNumber = (WmiQuery.GetHddSerialNumber ?? string.Empty).Trim();
                string billAcceptorSerialNumber = (cashValidator.SerialNumber ?? string.Empty).Trim();
                var generationArgs = new CertificateGenerationArgs
                {
                    KioskID = ConverterHelper.ToInt(kioskId),
                    UserID = userId,
                    CertificateSerial = previousCertificateSerial,
                    WindowsSerial = windowsSerial,
                    BillAcceptorSerialNumber = billAcceptorSerialNumber,
                    HddSerialNumber = hddSerialNumber
                };

                byte[] certificateData = client.GenerateCertificate(generationArgs);
                // A null certificate ends the method with no import, status report or restart.
                if (certificateData != null)
                {
                    var certificate = Garvifen.Terminal.Modules.Certificates.ImportFromPFX(certificateData, kioskId);
                    eventManager.AddToEventLog(EventSource.Security, EventCode.SoftwareCertificate,
                        string.Format("Пользователь: userId = {0}.{1}", userId,
                            string.IsNullOrEmpty(previousCertificateSerial) ? string.Empty : " Предыдущий серийный номер сертификата: " + previousCertificateSerial));
                    Logger.Info("Перерегистрация в системе закончена");

                    // Success is reported before the database password change, so the report does
                    // not depend on the re-keying.
                    if (this.command != null)
                    {
                        this.command.ExecutedSuccess = true;
                        this.SetCommandStatus(client);
                    }

                    try
                    {
                        dbManager.ChangePassword(certificate);
                        eventManager.AddToEventLog(EventSource.DataBase, EventCode.DataBaseChangePassword, null);
                    }
                    catch (SqliteCryptoExeption cryptoException)
                    {
                        // When re-keying fails with SqliteCryptoExeption, the event is logged and
                        // the database is recreated with Recreate(false). Other exceptions reach
                        // the outer catch after success has already been reported.
                        Logger.Error(cryptoException, cryptoException);
                        eventManager.AddToEventLog(EventSource.DataBase, EventCode.DataBaseCracking, "БД будет пересоздана.");
                        dbManager.Recreate(false);
                    }

                    DispatcherController.ShutdownDispatcher(ExitReason.Restart);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    this.SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Refuses while the validator is handling money, then closes it, waits 500 ms and opens it
        /// again. IsReceivingMoney is read through IBaseCashValidator, so a validator that lacks
        /// that interface makes the cast throw and the command fail.
        /// </summary>
        private void ReinitializeValidator(IUpdatesService client)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды реинициализации купюроприемника");
                var cashValidator = DependencyManager.Resolve<ICashValidator>();
                if (((IBaseCashValidator)cashValidator).IsReceivingMoney)
                {
                    throw new InvalidOperationException("Выполнение команды невозможно, купюроприемник работает с деньгами");
                }

                cashValidator.Close();
                Thread.Sleep(500);
                cashValidator.Open();

                if (this.command != null)
                {
                    this.command.ExecutedSuccess = true;
                    this.SetCommandStatus(client);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                    this.SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Runs an encashment for user_id through IEncashmentManager. A false result becomes an
        /// ArgumentException and a failure report. Without a manager, only the message is set, and
        /// ExecutedSuccess keeps the true assigned before dispatch.
        /// </summary>
        private void PerformRemoteEncashment(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                int userId = ConverterHelper.ToInt(new KioskArguments(kioskCommand.RawArgs)["user_id"]);
                Logger.InfoFormat("Выполнение удаленной инкассации, код пользователя = {0}", userId);

                if (this.EncashmentManager != null)
                {
                    // The manager's boolean result is the only success signal; no other outcome is
                    // read from it.
                    if (!this.EncashmentManager.PerformRemoteEncash(userId))
                    {
                        throw new ArgumentException("Инкассация не проведена");
                    }

                    this.command.ErrorMessage = string.Empty;
                    this.command.ExecutedSuccess = true;
                }
                else
                {
                    Logger.Warn("Не найден EncashmentManager");
                    this.command.ErrorMessage = "Не найден EncashmentManager";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (this.command != null)
                {
                    this.command.ExecutedSuccess = false;
                    this.command.ErrorMessage = ex.Message;
                }
            }

            Logger.InfoFormat("Удаленная инкассация завершена");
            this.SetCommandStatus(client);
        }
        #endregion

        #endregion
    }
}
