/*
 * Keeps the kiosk's network links in order of preference, checks on a timer that the payment
 * server answers, and moves to the next link when it doesn't. The interfaces are the LAN adapters
 * found at initialization plus the dial-up modems found through DotRas, all held in one list. The
 * connect loop, the secondary-link test and the priority timer all read that list's order as
 * preference. Initialize must succeed before Start does any work; Start then arms the connection
 * and traffic timers, and UpdateState arms the priority timer only while a lower-ranked link is
 * active. CheckAndConnect is the single entry for checking and reconnecting, serialized by a lock
 * and by a reset event that Uninitialize waits on. The service-client properties count the clients
 * they hand out so a link switch can wait for them, and traffic is written to the database per UTC
 * hour.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using DotRas;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Interfaces.Network;
using Interfaces.Network.Enums;
using Interfaces.Network.Event;
using log4net;
using Microsoft.Win32;
using Network.Data;
using Network.Interfaces;
using Network.NetworkInterfaces;
using Network.ServiceClients;
using Network.ServiceClients.Base;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Terminal.Modules;
using SettingsConfig;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;
using Timer = System.Timers.Timer;
using Utilities;
using Utilities.ExtensionHelpers;
using TimeoutException = System.TimeoutException;

#endregion

namespace Network
{
    /// <summary>
    /// Shared state here (the interface list, flags, service clients and counters) is touched at
    /// once from timer callbacks, RAS watcher events and outside callers; the lock fields and reset
    /// events below are the only coordination.
    /// </summary>
    internal class ConnectionManager : IConnectionManager, IInitializable, IConnectionCommunicator, INotifyPropertyChanged
    {
        #region ctor

        /// <summary>
        /// All three timers are one-shot (AutoReset false). Each Elapsed handler stops its timer
        /// and starts it again only after its work is done, so runs of one handler never overlap
        /// and the next interval counts from the end of the previous run.
        /// </summary>
        internal ConnectionManager()
        {
            connectionCheckTimer.AutoReset = false;
            connectionCheckTimer.Elapsed += ConnectionTimerFire;
            
            priorityCheckTimer.AutoReset = false;
            priorityCheckTimer.Elapsed += PriorityTimerFire;
        
            trafficCounterTimer.AutoReset = false;
            trafficCounterTimer.Elapsed += TrafficCounterTimerFire;

            // The RAS watcher reports dial-up connects and disconnects outside the timer cycle, so
            // a dropped modem leads straight into a connection check.
            var connectionEvents = new RasConnectionWatcher { EnableRaisingEvents = true };
            connectionEvents.Connected += ConnectionWatcherOnConnected;
            connectionEvents.Disconnected += ConnectionWatcherDisconnected;
        }

        /// <summary>
        /// Only logs the modem name and link speed; a failure to read the statistics is logged and
        /// does not leave the handler.
        /// </summary>
        private void ConnectionWatcherOnConnected(object sender, RasConnectionEventArgs e)
        {
            try
            {
                RasLinkStatistics statistics = e.Connection.GetLinkStatistics();
                Logger.InfoFormat("Соединение установлено через модем {0}, скорость соединения: {1}", e.Connection.Device.Name, statistics.LinkSpeed);
            }
            catch (Exception ex)
            {
                Logger.Info("Не удалось получить статистику соединения", ex);
            }
        }

        [OnBackgroundThread]
        private void ConnectionWatcherDisconnected(object sender, RasConnectionEventArgs e)
        {
            try
            {
                // The reconnect check runs before the matching modems are told they were
                // disconnected; CheckAndConnect returns at once if another check is already
                // running.
                OnModemDisconnected();
                // Matches on the device through ModemInterface.IsDeviceEqual, so every wrapped
                // modem on that device is notified; an unmatched device only triggers the check
                // above.
                foreach (ModemInterface item in Interfaces.Select(o => o.Interface).OfType<ModemInterface>().Where(o => ModemInterface.IsDeviceEqual(e.Connection.Device, o.Device)))
                {
                    item.OnDisconnected();
                    Logger.InfoFormat("Соединение через модем {0} разорвано", e.Connection.Device.Name);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Не удалось получить статистику соединения", ex);
            }
        }

        #endregion
        private static readonly ILog Logger = LogManager.GetLogger("ConnectionManager");
        /// <summary>
        /// Stored under SettingsManager.SettingsPath; it holds the default routes seen at startup
        /// so they can still be restored when route print shows none.
        /// </summary>
        private const string SavedRouteFileName = "routes.json";

        /// <summary>
        /// All wrapped interfaces, filled by InitializeInternal and SearchForModems. Reorder sorts
        /// it, and the code below treats index 0 as the most preferred link.
        /// </summary>
        private readonly List<INetworkInterfaceWrapper> interfaces = new List<INetworkInterfaceWrapper>();

        #region events
        public event EventHandler ConnectionEstablished;
        public event EventHandler ConnectionBroken;
        public event EventHandler DisableReceivePayments;
        public event EventHandler EnableReceivePayments;
        public event EventHandler<NetworkInterfaceEventArgs> ActiveInterfaceChanged;

        #endregion
        IDBSettingsConfig _dbSettingsConfig;
        IDBSettingsConfig DbSettingsConfig
        {
            get
            {
                // Resolved on first use and cached from then on.
                return _dbSettingsConfig ?? (_dbSettingsConfig = DependencyManager.Resolve<IDBSettingsConfig>());
            }
        }

        #region fields
        /// <summary>
        /// These events serve as flags that any thread can read with WaitOne(0): set while
        /// initialized, while initializing and while uninitializing.
        /// </summary>
        private readonly ManualResetEvent initializedEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent initializingEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent uninitializingEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled. CheckAndConnect resets it while it runs and sets it in finally, so
        /// IsConnectionInProgress is true exactly during a check and Uninitialize can wait for a
        /// running check to end.
        /// </summary>
        private readonly ManualResetEvent connectionCheckAllowEvent = new ManualResetEvent(true);

        private readonly object initializeLocker = new object();
        private readonly object connectionLocker = new object();
        private readonly object modemSearchLocker = new object();
        private readonly object connectionCounterLocker = new object();

        /// <summary>
        /// Intervals come from settings in seconds and are read once, when the instance is built.
        /// Reading NetworkSettings here also fills the static settingsManager field.
        /// </summary>
        private Timer connectionCheckTimer = new Timer(TimeSpan.FromSeconds(NetworkSettings.ConnectionCheckFrequency).TotalMilliseconds);
        private Timer priorityCheckTimer = new Timer(TimeSpan.FromSeconds(NetworkSettings.PriorityCheckFrequency).TotalMilliseconds);
        /// <summary>
        /// InitializeInternal sets its first interval to end near the close of the current hour;
        /// the first tick then switches it to one hour.
        /// </summary>
        private Timer trafficCounterTimer = new Timer {Enabled = false};

        private X509Certificate2 certificate;
        /// <summary>
        /// True after a check that ended without reaching the server. The next CheckAndConnect then
        /// walks the interface list even if some interface still reports Active.
        /// </summary>
        private bool previousConnectFailed;
        /// <summary>
        /// Set by WriteRouteData; RestoreInitialRoutes does nothing unless routes were changed in
        /// this session.
        /// </summary>
        private bool isRoutesWritten;
        /// <summary>
        /// Number of service clients handed out and not yet disposed; guarded by
        /// connectionCounterLocker and never allowed below zero.
        /// </summary>
        private int clientsUsed;
        /// <summary>
        /// Null until IsUACEnabled first reads the registry, then cached for the life of the
        /// instance.
        /// </summary>
        private bool? isUACEnabled;
        /// <summary>
        /// Time of the first failed check in the current outage; null while the server is
        /// reachable.
        /// </summary>
        private DateTime? connectionLostTime;

        #endregion

        #region serice clients

        /// <summary>
        /// One lock per pooled client, so rebuilding one client never blocks callers of another.
        /// </summary>
        private volatile object bncClientLocker = new object();
        private volatile object eventsClientLocker = new object();
        private volatile object paymentsClientLocker = new object();
        private volatile object updatesClientLocker = new object();

        private UpdatesServiceClient updatesService;
        private PaymentsServiceClient paymentsService;
        private EventsServiceClient eventsService;

        #endregion

        #region props

        public DateTime? ConnectionLostTime
        {
            get { return connectionLostTime; }
            set
            {
                // Notifies only on a real change, so repeated failed checks that keep the first
                // outage time raise nothing.
                if (connectionLostTime != value)
                {
                    connectionLostTime = value;
                    NotifyPropertyChanged("ConnectionLostTime");
                }
            }
        }

        public WaitHandle InitializationHandle
        {
            get { return initializedEvent; }
        }

        public InitializePriority InitPriority
        {
            get { return InitializePriority.Normal; }
        }

        public bool IsSecondaryInterfaceUsed
        {
            // True when the active link is not the first in the sorted list. FindIndex gives -1
            // when nothing is connected and 0 for the preferred link, and both read as false; with
            // [LAN, modem] and the modem active it gives 1, so true.
            get { return interfaces.FindIndex(o => o.IsConnected && o.Interface.Status == NetworkStatus.Active) > 0; }
        }

        private bool CanSwitchToPriorityInterface
        {
            // Decides whether a forced reconnect could land on a better link. With no current
            // interface it allows it, and when the current one is first it refuses. Otherwise it
            // refuses only if every interface ahead is a disconnected Ethernet adapter: [Ethernet
            // down, modem active] gives false, while any non-Ethernet interface or connected
            // Ethernet ahead gives true.
            get
            {
                var list = Interfaces.ToList();
                INetworkInterfaceWrapper device = CurrentInterfaceWrapper;
                if (device == null)
                {
                    return true;
                }
                int deviceIndex = list.IndexOf(device);

                if (deviceIndex == 0)
                {
                    return false;
                }

                return !list.Take(deviceIndex).All(o => o.Interface.Type == InterfaceType.Lan && o.Interface.Status != NetworkStatus.Active);
            }
        }

        public int ActiveClientsCount
        {
            get { return clientsUsed; }
        }

        private bool isConnected;
        public bool IsConnected
        {
            // A working network is not enough: IsConnected also needs a terminal certificate,
            // which the service clients are built with. IsNetworkConnected returns the raw flag,
            // and UpdateState compares against it to find transitions.
            get { return isConnected && Certificate != null; }
            set
            {
                // Notifies on every assignment, and UpdateState assigns it after every check.
                isConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }
        public bool IsNetworkConnected
        {
            get { return isConnected; }
        }

        public IEnumerable<INetworkInterfaceWrapper> Interfaces
        {
            get { lock (interfaces) { return interfaces.ToArray(); } }
        }

        public X509Certificate2 Certificate
        {
            // Loaded once and cached. While GetTerminalCertificate returns null, the ?? calls it
            // again on every read, so a certificate that appears later is picked up.
            get { return certificate ?? (certificate = Certificates.GetTerminalCertificate()); }
        }

        protected IDBTrafficManager IdbTrafficManager
        {
            get { return idbTrafficManager ?? (idbTrafficManager = DependencyManager.Resolve<IDBTrafficManager>()); }
        }

        public long CurrentInterfaceTrafficUsage
        {
            // Sums the counters of all interfaces, not only the active one; UpdateTrafficUsage
            // takes differences between successive values of this sum.
            get { return Interfaces.Sum(o => o.TrafficUsage); }
        }

        #region settings

        public static SettingsManager SettingsManager
        {
            // Static and resolved lazily; GetGPRSSettings reads the same static field directly.
            get { return settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsManager>()); }
        }

        public static NetworkSettings NetworkSettings
        {
            get { return SettingsManager.Settings.NetworkSettings; }
        }
        
        #endregion

        #region communicator

        private bool IsAlive<T>(MultiAddressClientBase<T> client) where T : class
        {
            // A pooled client is reused only while its WCF channel is Opened; a null client or any
            // other state leads to a new one.
            return client != null && client.ChanelState==CommunicationState.Opened;
        }

        [OnBackgroundThread]
        private void CloseCommunicator(IMultiAddressClientBase client)
        {
            if (client != null)
                client.CloseCommunicator();
        }
        
        public Garvifen.TerminalServer.UpdatesService.IUpdatesService UpdatesService
        {
            get
            {
                // With pooling on, one shared client is kept and rebuilt under double-checked
                // locking once its channel is no longer open, with the old one closed first. Every
                // read counts as a use, so a caller must dispose what it gets to bring the counter
                // back down.
                if (NetworkSettings.EnableNetworkClientPooling)
                {
                    if (!IsAlive(updatesService))
                    {
                        lock (updatesClientLocker)
                        {
                            if (!IsAlive(updatesService))
                            {
                                CloseCommunicator(updatesService);

                                updatesService = new UpdatesServiceClient(NetworkSettings.UpdatesServiceURL, Certificate);
                                // Disposing the shared client only lowers the counter; the client
                                // stays in the field for the next caller.
                                updatesService.Disposed += DecrementClientCounter;
                                updatesService.Open();
                            }
                        }
                    }

                    IncrementClientCounter();
                    
                    return updatesService;
                }

                // Without pooling every read builds and opens a new client; its Disposed handler
                // lowers the counter and closes the channel.
                var updatesServiceClient = new UpdatesServiceClient(NetworkSettings.UpdatesServiceURL, Certificate);
                updatesServiceClient.Disposed += DecrementClientCounterAndDispose;
                updatesServiceClient.Open();

                IncrementClientCounter();

                return updatesServiceClient;
            }
        }

        public Garvifen.TerminalServer.PaymentsService.IPaymentsService PaymentsService
        {
            get
            {
                // Payments pooling has its own setting, separate from the
                // EnableNetworkClientPooling flag that the updates and events services use.
                if (NetworkSettings.EnablePaymentsClientPooling)
                {
                    if (!IsAlive(paymentsService))
                    {
                        lock (paymentsClientLocker)
                        {
                            if (!IsAlive(paymentsService))
                            {
                                CloseCommunicator(paymentsService);

                                paymentsService = new PaymentsServiceClient(NetworkSettings.PaymentsServiceURL, Certificate);
                                paymentsService.Disposed += DecrementClientCounter;
                                paymentsService.Open();
                            }
                        }
                    }

                    IncrementClientCounter();
                    
                    return paymentsService;
                }
                
                var paymentsServiceClient = new PaymentsServiceClient(NetworkSettings.PaymentsServiceURL, Certificate);
                paymentsServiceClient.Disposed += DecrementClientCounterAndDispose;
                paymentsServiceClient.Open();

                IncrementClientCounter();

                return paymentsServiceClient;
            }
        }

        public Garvifen.TerminalServer.EventsService.IEventsService EventsService
        {
            get
            {
                // Same pattern as UpdatesService, under the same pooling setting.
                if (NetworkSettings.EnableNetworkClientPooling)
                {
                    if (!IsAlive(eventsService))
                    {

                        lock (eventsClientLocker)
                        {
                            if (!IsAlive(eventsService))
                            {
                                CloseCommunicator(eventsService);

                                eventsService = new EventsServiceClient(NetworkSettings.EventsServiceURL, Certificate);
                                eventsService.Disposed += DecrementClientCounter;
                                eventsService.Open();
                            }
                        }
                    }

                    IncrementClientCounter();

                    return eventsService;
                }

                var eventsServiceClient = new EventsServiceClient(NetworkSettings.EventsServiceURL, Certificate);
                eventsServiceClient.Disposed += DecrementClientCounterAndDispose;
                eventsServiceClient.Open();

                IncrementClientCounter();

                return eventsServiceClient;
            }
        }

        public Garvifen.TerminalServer.TerminalService.ITerminalService GetTerminalService(string name, string password)
        {
            // Never pooled: each call opens a new client with the given credentials. The counter
            // is raised before Open, and disposing lowers it and closes the channel.
            var c = new TerminalServiceClient(NetworkSettings.TerminalServiceURL, name, password);
            c.Disposed += DecrementClientCounterAndDispose;
            IncrementClientCounter();
            c.Open();
            return c;
        }

        private void IncrementClientCounter()
        {
            // Counted so that PriorityTimerFire can wait for callers to release their clients
            // before it switches links.
            lock (connectionCounterLocker)
            {
                clientsUsed++;
            }
            NotifyPropertyChanged("ActiveClientsCount");
        }

        private void DecrementClientCounter(object sender, EventArgs eventArgs)
        {
            lock (connectionCounterLocker)
            {
                clientsUsed--;
                // Clamped at zero so that extra Disposed events cannot push ActiveClientsCount
                // below zero.
                if (clientsUsed < 0)
                {
                    clientsUsed = 0;
                }
            }
            NotifyPropertyChanged("ActiveClientsCount");
        }

        private void DecrementClientCounterAndDispose(object sender, EventArgs eventArgs)
        {
            DecrementClientCounter(sender, eventArgs);

            // Used for unpooled clients, where the sender is the client itself, so its channel is
            // closed after the count drops; a sender of any other type is only counted.
            var client = sender as IMultiAddressClientBase;
            if (client != null)
            {
                client.CloseCommunicator();
            }
        }

        #endregion

        private DateTime CurrentTrafficPeriod
        {
            get
            {
                var now = DateTime.UtcNow;
                // Start of the current UTC hour, the key under which traffic is stored: 14:37:12
                // UTC gives 14:00:00 of the same day.
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            }
        }

        #endregion

        protected virtual void OnActiveInterfaceChanged(INetworkInterfaceWrapper newDevice)
        {
            if (ActiveInterfaceChanged != null)
            {
                var e = new NetworkInterfaceEventArgs();
                // With a null device the handlers still receive arguments, with Interface left
                // unset.
                if (newDevice != null)
                {
                    e.Interface = newDevice.Interface;
                }
                ActiveInterfaceChanged(this, e);
            }
        }

        protected virtual void OnConnectionEstablished()
        {
            EventHandler handler = ConnectionEstablished;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Связь с сервером потеряна (разрыв сетевого соединения)
        /// </summary>
        public virtual void OnConnectionBroken()
        {
            EventHandler handler = ConnectionBroken;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnDisableReceivePayments()
        {
            EventHandler handler = DisableReceivePayments;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnEnableReceivePayments()
        {
            EventHandler handler = EnableReceivePayments;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #region properties

        public bool IsInitialized
        {
            get { return initializedEvent.WaitOne(0); }
        }

        public bool IsInitializing
        {
            get { return initializingEvent.WaitOne(0); }
        }

        public bool IsConnectionInProgress
        {
            get { return !connectionCheckAllowEvent.WaitOne(0); }
        }

        public bool IsUninitializing
        {
            get { return uninitializingEvent.WaitOne(0); }
        }

        #endregion

        #region timers control

        [OnBackgroundThread]
        private void PriorityTimerFire(object sender, ElapsedEventArgs e)
        {
            priorityCheckTimer.Stop();

            try
            {
                if (IsSecondaryInterfaceUsed)
                {
                    Logger.DebugFormat("Попытка перейти на основное соединение. Активный интерфейс: {0}", CurrentInterface);
                    if (CanSwitchToPriorityInterface)
                    {
                        // Waits for open service clients to be released before switching, polling
                        // every 200 ms for at most 5 minutes: 300000 / 200 = 1500 polls. After
                        // that the switch goes ahead even if clients are still open.
                        int counter = 0;
                        TimeSpan interval = TimeSpan.FromMilliseconds(200);
                        double maxIterations = TimeSpan.FromMinutes(5).TotalMilliseconds/interval.TotalMilliseconds;
                        while (ActiveClientsCount!=0 && counter < maxIterations)
                        {
                            Thread.Sleep(interval);
                            counter++;
                        }

                        // A forced check skips the reachability test and walks the list from the
                        // most preferred interface.
                        CheckAndConnect(true);
                    }
                    else
                    {
                        Logger.DebugFormat("Основное соединение не доступно");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message, ex);
            }
            finally
            {
                // Uninitialize sets the timer field to null, so a handler that finishes after
                // shutdown does not start it again.
                if (priorityCheckTimer != null)
                {
                    priorityCheckTimer.Start();
                }
            }
        }

        [OnBackgroundThread]
        private void ConnectionTimerFire(object sender, ElapsedEventArgs e)
        {
            connectionCheckTimer.Stop();

            try
            {
                // The periodic health check. Exceptions are logged, and the finally block always
                // starts the timer again.
                CheckAndConnect();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message, ex);
            }
            finally
            {
                if (connectionCheckTimer != null)
                {
                    connectionCheckTimer.Start();
                }
            }
        }

        [OnBackgroundThread]
        private void TrafficCounterTimerFire(object sender, ElapsedEventArgs e)
        {
            trafficCounterTimer.Stop();
            // The first tick used the shorter interval set at initialization to line up with the
            // hour; from here on the timer fires hourly.
            trafficCounterTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
            UpdateTrafficUsage();
            if (trafficCounterTimer != null)
            {
                trafficCounterTimer.Start();
            }
        }

        #endregion

        #region public methods

        [OnBackgroundThread]
        private void SearchForModemsAsync()
        {
            // No weaver moves [OnBackgroundThread] methods off the caller's thread in this build.
            ThreadPool.QueueUserWorkItem(state => SearchForModems());
        }

        private void SearchForModems()
        {
            // Non-blocking: if a scan is already running, a second caller returns at once instead
            // of queuing.
            if (!Monitor.TryEnter(modemSearchLocker))
            {
                return;
            }
            try
            {
                ReadOnlyCollection<RasDevice> devices = null;
                int attemptsCount = 0;
                do
                {
                    try
                    {
                        // RasDevice.GetDevices can throw RasException, and it is then retried once
                        // per second up to 20 times. The same retry is forced when no modem device
                        // exists and there is neither an active Ethernet link nor a known modem,
                        // so a modem that appears late gets about 20 seconds to show up.
                        devices = RasDevice.GetDevices();
                        if (devices.All(o => o.DeviceType != RasDeviceType.Modem) && !HasActiveEthernet && !HasModems)
                        {
                            throw new RasException("No devices found");
                        }
                        break;
                        
                    }
                    catch (RasException )
                    {
                        attemptsCount++;
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                } 
                while (attemptsCount < 20);

                // If all 20 attempts threw inside GetDevices, devices stays null and nothing is
                // added; if they ended on the forced retry, devices holds the last list, which has
                // no modems.
                if (devices != null)
                {
                    // Adds only modem devices that are not already wrapped; ContainsDevice
                    // compares device type and name.
                    var deviceCollection = devices.Where(o => o.DeviceType == RasDeviceType.Modem && !ContainsDevice(o)).ToArray();
                    deviceCollection.ParallelForEach(device =>
                        {
                            var modem = new ModemInterface(device);
                            // Each new modem gets this manager as its data provider and is
                            // initialized before its wrapper joins the list.
                            modem.SetDataProvider(this);
                            modem.Initialize();
                            lock (interfaces)
                            {
                                interfaces.Add(new NetworkInterfaceWrapper(modem));
                            }
                            Logger.Info("Добавлен модем " + modem.FullName);
                        });

                    // Priorities are assigned and the list re-sorted only when something was
                    // added.
                    if (deviceCollection.Any())
                    {
                        UpdatePriorities();
                        Reorder();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(modemSearchLocker);
            }
        }

        private bool ContainsDevice(RasDevice device)
        {
            return
                Interfaces.Where(o => o.Interface.Type == InterfaceType.Modem).Select(o => o.Interface).OfType<ModemInterface>().
                    Any(o => o.Device.DeviceType == device.DeviceType && o.Device.Name == device.Name);
        }

        public void Start()
        {
            // StartInternal waits for Initialize and then checks the links, so it must not hold up
            // the caller; no weaver moves it to a background thread in this build.
            ThreadPool.QueueUserWorkItem(state => StartInternal());
        }

        [OnBackgroundThread]
        private void StartInternal()
        {
            // Waits with no timeout, so nothing is started until some Initialize call has
            // succeeded.
            initializedEvent.WaitOne();
            try
            {
                Logger.DebugFormat("Запуск сетевых подключений");
                // The priority timer is not started here; UpdateState starts it only while a
                // secondary link is in use. The first check is forced, so the preferred interface
                // is tried before any timer tick.
                trafficCounterTimer.Start();
                connectionCheckTimer.Start();
                CheckAndConnect(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public void Initialize()
        {
            // Double-checked: the quick test avoids the lock, and the test inside it keeps two
            // callers from both running InitializeInternal.
            if (IsInitialized || IsInitializing)
            {
                return;
            }

            lock (initializeLocker)
            {
                if (!IsInitialized && !IsInitializing)
                {
                    initializingEvent.Set();
                    InitializeInternal();
                }
            }
        }

        private void InitializeInternal()
        {
            Logger.Info("Инициализация модуля...");
            // Starts from a disconnected state: the outage time is set and ConnectionBroken raised
            // before any link is tried, and ReceivePaymentsEnabled stays false until the first
            // successful check.
            ConnectionLostTime = DateTime.Now;
            OnConnectionBroken();
            try
            {
                if (IsUACEnabled)
                {
                    Logger.Warn(
                        @"Приоритезация интерфейсов отключена, так как UAC активирован. Для его отключения необходимо в Панели управления выбрать пункт 'Учетные записи пользователей' и в параметрах контроля учетных записей  выбрать 'Не уведомлять'.После этого необходимо перезагрузить компьютер.");
                }

                // Existing dial-up sessions are hung up, so the modems are free when the connect
                // loop reaches them.
                HungUpMobileConnections();
                
                // Routes are read before any interface is wrapped or connected.
                ReadInitialRoutes();
                // Only Ethernet, Gigabit Ethernet and wireless adapters are wrapped; adapters of
                // other types are ignored, and modems come from SearchForModems.
                foreach (NetworkInterface t in NetworkInterface.GetAllNetworkInterfaces().Where(o => o.NetworkInterfaceType == NetworkInterfaceType.Ethernet || 
                                                                                                    o.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet|| 
                                                                                                    o.NetworkInterfaceType == NetworkInterfaceType.Wireless80211).ToArray())
                {
                    var network = new LanInterface(t);
                    network.SetDataProvider(this);
                    interfaces.Add(new NetworkInterfaceWrapper(network));
                    Logger.Info("Добавлен сетевой интерфейс " + network.Name);
                }

                SearchForModems();
                UpdatePriorities();
                Reorder();
                // Sets the baseline so that the first write covers only traffic not yet stored for
                // this hour. With counters at 5,000,000 and 1,200,000 already stored, the baseline
                // is 3,800,000 and the next UpdateTrafficUsage passes 1,200,000; Math.Max keeps it
                // at zero when the stored value exceeds the counters.
                previousTrafficUsage = Math.Max(CurrentInterfaceTrafficUsage - IdbTrafficManager.GetTrafficByPeriod(CurrentTrafficPeriod), 0);
                UpdateTrafficUsage();
                // Aims the first traffic tick at minute 59 of the current local hour: at 10:20 it
                // waits 39 minutes. Seconds are ignored, and at minute 59 itself it waits a full
                // hour.
                TimeSpan now = DateTime.Now.TimeOfDay;
                double trafficTimerInterval = TimeSpan.FromMinutes(59 - now.Minutes).TotalMilliseconds;
                if (now.Minutes >= 59)
                {
                    trafficTimerInterval = TimeSpan.FromHours(1).TotalMilliseconds;
                }

                trafficCounterTimer.Interval = trafficTimerInterval;

                // Set only on success, and StartInternal waits on it.
                initializedEvent.Set();
                Logger.Info("Инициализация модуля выполнена");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            // Reset whether or not initialization succeeded, so a failed run can be repeated by
            // calling Initialize again.
            initializingEvent.Reset();
        }

        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");
            // Setting this first makes CheckAndConnect refuse new runs. The next line waits up to
            // 5 minutes for a check in progress to finish.
            uninitializingEvent.Set();
            connectionCheckAllowEvent.WaitOne(TimeSpan.FromMinutes(5));
            try
            {

                // The finally block still runs on this early return and clears the flags.
                if (!IsInitialized)
                {
                    return;
                }

                connectionCheckTimer.Stop();
                priorityCheckTimer.Stop();
                trafficCounterTimer.Stop();

                // Handlers are unhooked and the fields nulled; the timer callbacks test these
                // fields for null before starting the timers again.
                connectionCheckTimer.Elapsed -= ConnectionTimerFire;
                priorityCheckTimer.Elapsed -= PriorityTimerFire;
                trafficCounterTimer.Elapsed -= TrafficCounterTimerFire;
                connectionCheckTimer = null;
                priorityCheckTimer = null;
                trafficCounterTimer = null;

                // Writes the traffic gathered since the last hourly tick before the interfaces are
                // released.
                UpdateTrafficUsage();

                foreach (INetworkInterfaceWrapper t in Interfaces)
                {
                    t.Interface.Uninitialize();
                }

                // Puts back the default routes read at startup, if this session rewrote them.
                RestoreInitialRoutes();
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                initializedEvent.Reset();
                Logger.Info("Деинициализация модуля выполнена");
                uninitializingEvent.Reset();
            }
        }

        private void UpdatePriorities()
        {
            NetworkInterfaceSetting[] currentSettings = NetworkSettings.InterfaceSettings;
            INetworkInterfaceWrapper[] targets = Interfaces.ToArray();

            foreach (INetworkInterfaceWrapper item in targets)
            {
                // Priorities saved under an interface's name are applied first.
                NetworkInterfaceSetting setting = currentSettings.FirstOrDefault(o => o.Name == item.Interface.Name);
                if (setting != null)
                {
                    item.Priority = setting.Priority;
                }
            }

            int maxPriority = targets.Any() ? targets.Max(o => o.Priority) : 0;
            INetworkInterfaceWrapper[] newTargets;
            // Interfaces still at priority 0 are numbered after the current highest, ordered by
            // status descending and then by type. UseModem flips only the direction of the type
            // order. With saved priorities 1 and 2 and two new adapters, the new ones get 3 and 4.
            if (NetworkSettings.UseModem)
            {
                newTargets = targets.Where(o => o.Priority == 0).OrderByDescending(o => o.Interface.Status).ThenByDescending(o => o.Interface.Type).ToArray();
            }
            else
            {
                newTargets = targets.Where(o => o.Priority == 0).OrderByDescending(o => o.Interface.Status).ThenBy(o => o.Interface.Type).ToArray();
            }

            foreach (INetworkInterfaceWrapper o in newTargets)
            {
                o.Priority = ++maxPriority;
            }

            // Settings are written back only when some interface got a new number, so a run that
            // changes nothing leaves the file alone.
            if (newTargets.Length != 0)
            {
                SettingsManager.Settings.NetworkSettings.InterfaceSettings = CurrentSettings;
                SettingsManager.Save();
            }
        }

        public bool HasModems
        {
            get { return Interfaces.Any(o => o.Interface.Type == InterfaceType.Modem); }
        }

        public bool HasActiveEthernet
        {
            get { return Interfaces.Any(o => o.Interface.Type == InterfaceType.Lan && o.Interface.Status == NetworkStatus.Active); }
        }

        public NetworkInterfaceSetting[] CurrentSettings
        {
            // Name and priority of each interface in the list's current order, in the form stored
            // in settings.
            get { return Interfaces.Select(o => new NetworkInterfaceSetting { Name = o.Interface.Name, Priority = o.Priority }).ToArray(); }
        }

        public void Reorder()
        {
            // Uses the wrappers' own comparison; the rest of this class treats the resulting order
            // as preference order.
            lock (interfaces)
            {
                interfaces.Sort();
            }
        }

        /// <summary>
        /// Null until ReadInitialRoutes runs, and it stays null under UAC because the read is
        /// skipped then.
        /// </summary>
        public WindowsRoute[] InitialRoutes { get; private set; }

        private void ReadInitialRoutes()
        {
            // Route reading and writing are both skipped under UAC, as the warning logged at
            // initialization states.
            if (IsUACEnabled)
            {
                return;
            }

            try
            {
                Logger.Debug("Чтение начальных маршрутов");
                // Asks route print for default-route lines only.
                string output = GetProcessOutput("route", "print 0.0.0.0");
                InitialRoutes = ParseRoutes(output);

                // A non-empty read replaces routes.json. An empty read falls back to the file, or
                // to an empty array when there is none, so a restart that begins without a default
                // route can still restore the earlier ones.
                if (InitialRoutes.Any())
                {
                    SavedRoutes = InitialRoutes;
                }
                else
                {
                    InitialRoutes = SavedRoutes ?? new WindowsRoute[0];
                }

                Logger.DebugFormat("Начальные маршруты успешно загружены ({0} записей)", InitialRoutes.Length);
                foreach (WindowsRoute route in InitialRoutes)
                {
                    Logger.Debug(route);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private void RestoreInitialRoutes()
        {
            // Runs only if this session wrote routes, UAC is off and there is something to
            // restore.
            if (!isRoutesWritten || IsUACEnabled || !InitialRoutes.Any())
            {
                return;
            }

            try
            {
                Logger.Debug("Восстановление начальных маршрутов");

                RunProcessElevated("route", "delete 0.0.0.0");
                foreach (WindowsRoute route in InitialRoutes)
                {
                    var parameters = new StringBuilder();

                    if (route.IsPersistent)
                    {
                        parameters.Append("-p ");
                    }

                    parameters.AppendFormat("add {0} ", route.Destination);
                    parameters.AppendFormat("mask {0} {1} ", route.Mask, route.IsOnLinkGateway ? route.Interface : route.Gateway);
                    
                    if (!route.IsAutoMetric)
                    {
                        parameters.AppendFormat("metric {0}", route.Metric);
                    }

                    Logger.Debug("Записан маршрут " + parameters);
                    RunProcessElevated("route", parameters.ToString());
                }
                Logger.Debug("Начальные маршруты восстановлены");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private WindowsRoute[] ParseRoutes(string data)
        {
            // Reads two row shapes from the route print output. The first has a destination, a
            // mask, a gateway (an address or a word), an interface address and a metric of up to
            // four digits.
            MatchCollection matchCollection = Regex.Matches(data, @"(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+((\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})|\S+)\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,4})");
            var routes = matchCollection.OfType<Match>().Select(WindowsRoute.Parse);
            // The second matches rows that follow a carriage return and hold three addresses
            // followed by a number or by words in Latin or Cyrillic letters.
            matchCollection = Regex.Matches(data, @"\r\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d+|[A-zА-я ]+)\s+");
            // Union drops entries that compare equal, and rows that WindowsRoute.Parse rejects
            // come back as null and are filtered out.
            return routes.Union(matchCollection.OfType<Match>().Select(WindowsRoute.Parse)).Where(o => o != null).ToArray();
        }

        private static bool IsValidAddress(string address)
        {
            IPAddress parsed;
            // Accepts any text IPAddress can parse, IPv4 or IPv6; null or malformed input gives
            // false.
            return IPAddress.TryParse(address, out parsed);
        }

        private void WriteRouteData(INetworkInterfaceWrapper interfaceWrapper)
        {
            if (IsUACEnabled)
            {
                return;
            }
            // Set before any command runs, so shutdown restores the saved routes even when this
            // method returns early.
            isRoutesWritten = true;
            
            string gateway = interfaceWrapper.Interface.GatewayIP;

            Logger.Debug("Очистка существующих маршрутов");
            RunProcessElevated("route", "delete 0.0.0.0");
            Logger.DebugFormat("Запись маршрута по умолчанию. Gateway = {0}", gateway);

            // Without DNS addresses or a parsable gateway the method stops right after the delete.
            if (interfaceWrapper.Interface.DnsAdresses == null)
            {
                return;
            }

            if (!IsValidAddress(gateway))
            {
                return;
            }

            List<string> dsnAdresses = interfaceWrapper.Interface.DnsAdresses.ToList();
            
            Logger.DebugFormat("DnsAdresses = {0}", string.Join(", ", dsnAdresses.ToArray()));

            Logger.DebugFormat("route  add 203.0.113.14 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", string.Format(" add 203.0.113.14 mask 255.255.255.255 {0} metric 1", gateway));

            Logger.DebugFormat("route  add 10.172.100.21 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", string.Format(" add 10.172.100.21 mask 255.255.255.255 {0} metric 1", gateway));

            Logger.DebugFormat("route  add 10.172.3.246 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", string.Format(" add 10.172.3.246 mask 255.255.255.255 {0} metric 1", gateway));
            
            Logger.DebugFormat("route add 203.0.113.10 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", string.Format(" add 203.0.113.10 mask 255.255.255.255 {0} metric 1", gateway));

            // Each parsable DNS server address also gets a host route through the gateway, so name
            // lookups use the same link; entries that don't parse are skipped.
            dsnAdresses.Where(IsValidAddress).ToList().ForEach(r => RunProcessElevated("route", String.Format("add {0} mask 255.255.255.255 {1}", r, gateway)));
        }

        private string SavedRoutesPath
        {
            // Joined by plain string concatenation, with no separator added.
            get { return SettingsManager.SettingsPath + SavedRouteFileName; }
        }

        private WindowsRoute[] SavedRoutes
        {
            get
            {
                // Returns null when the file is missing or cannot be read or parsed. The setter
                // overwrites the whole file and only logs write errors.
                try
                {
                    if (!File.Exists(SavedRoutesPath))
                    {
                        return null;
                    }

                    using (var sr = new StreamReader(SavedRoutesPath))
                    {
                        return JsonConvert.DeserializeObject<WindowsRoute[]>(sr.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    return null;
                }
            }
            set
            {
                try
                {
                    using (var sw = new StreamWriter(SavedRoutesPath))
                    {
                        string routeSettings = JsonConvert.SerializeObject(value);
                        sw.Write(routeSettings);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Используемый сетевой интерфейс
        /// </summary>
        public INetworkInterfaceWrapper CurrentInterfaceWrapper
        {
            get
            {
                // A connected interface wins. With none connected it falls back to the lowest
                // Priority value, not the first list entry, so the result is null only for an
                // empty list.
                INetworkInterfaceWrapper value = Interfaces.FirstOrDefault(o => o.IsConnected);
                if (value == null)
                {
                    value = Interfaces.OrderBy(o => o.Priority).FirstOrDefault();
                }

                return value;
            }
        }

        /// <summary>
        /// Используемый сетевой интерфейс
        /// </summary>
        public INetworkInterface CurrentInterface
        {
            get
            {
                INetworkInterfaceWrapper device = CurrentInterfaceWrapper;
                return device != null ? device.Interface : null;
            }
        }

        /// <summary>
        /// Активирован ли UAC
        /// </summary>
        public bool IsUACEnabled
        {
            get
            {
                // Worked out once. Systems with a major version below 6 count as off; otherwise
                // PromptOnSecureDesktop above zero counts as on, so 1 gives true, and a missing,
                // non-numeric or zero value gives false.
                if (!isUACEnabled.HasValue)
                {
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        isUACEnabled = false;
                    }
                    else
                    {
                        RegistryKey uac = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System");
                        if (uac != null)
                        {
                            object prompt = uac.GetValue("PromptOnSecureDesktop");
                            int value;
                            isUACEnabled = prompt != null && int.TryParse(prompt.ToString(), out value) && value > 0;
                        }
                        else
                        {
                            isUACEnabled = false;
                        }
                    }
                }

                return isUACEnabled.GetValueOrDefault();
            }
        }

        public bool IsConfiguredManually
        {
            get { return NetworkSettings.ModemSettings.IsConfiguredManually; }
        }

        public RasPhoneBook PhoneBook
        {
            get
            {
                // Each read opens a new phone book object from the current user's phone book path.
                string path = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
                var phoneBook = new RasPhoneBook();
                phoneBook.Open(path);

                return phoneBook;
            }
        }

        public GprsSetting GetGPRSSettings(string mcc, string mnc)
        {
            // Reads the static settingsManager field directly; the instance's field initializers
            // have already filled it through NetworkSettings. An exact MCC and MNC match wins,
            // then an entry named after the configured modem brand; with neither, or with no GPRS
            // list loaded, the result is null.
            GprsSetting[] gprsSettings = settingsManager.GprsSettings.Settings;
            if (gprsSettings != null)
            {
                GprsSetting setting = gprsSettings.FirstOrDefault(o => o.MCC == mcc && o.MNC == mnc);
                if (setting == null)
                {
                    setting = gprsSettings.FirstOrDefault(o => o.Name == settingsManager.Settings.NetworkSettings.ModemSettings.Brand);
                }

                return setting;
            }

            return null;
        }

        #endregion

        public void OnModemDisconnected()
        {
            // Called by the RAS watcher on any modem disconnect; it just runs an unforced check.
            CheckAndConnect();
        }

        private void SetActiveInterface(INetworkInterfaceWrapper activeInterface)
        {
            try
            {
                if (activeInterface != null)
                {
                    // Every other connected interface is disconnected first, so at most one
                    // wrapper stays marked connected. The change event fires only when the target
                    // was not already active.
                    foreach (INetworkInterfaceWrapper nic in Interfaces.Where(o => o.IsConnected && o != activeInterface))
                    {
                        nic.Disconnect();
                    }

                    if (!activeInterface.IsConnected)
                    {
                        activeInterface.IsConnected = true;
                        Logger.InfoFormat("Активный интерфейс: {0}", activeInterface);
                        OnActiveInterfaceChanged(activeInterface);
                    }
                }
                else
                {
                    // With no target the connected flags are only cleared; Disconnect is not
                    // called.
                    foreach (INetworkInterfaceWrapper nic in Interfaces.Where(o => o.IsConnected))
                    {
                        nic.IsConnected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            // Raised on every call, even when nothing changed or an error was logged.
            NotifyPropertyChanged("CurrentInterface");
        }
        
        private void SetActiveInterface(string address)
        {
            try
            {
                // Picks the interface whose unicast address equals the local end of the test
                // connection; with no match the null overload clears all connected flags.
                INetworkInterfaceWrapper device = Interfaces.FirstOrDefault(o => o.Interface.UnicastIP == address);
                SetActiveInterface(device);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private bool Ping()
        {
            if (Certificate == null)
            {
                return false;
            }
            try
            {
                // Goes through the PaymentsService property, so the call counts as a client use
                // and the using block gives it back. With pooling only the counter drops; without
                // pooling the channel is also closed.
                using (Garvifen.TerminalServer.PaymentsService.IPaymentsService client = PaymentsService)
                {
                    client.Ping();
                    return true;
                }
            }
            catch (TimeoutException)
            {
                // Timeouts and WCF communication errors are read as a possibly missing link and
                // just give false.
                Logger.Info("Соединение может отсутствовать");
            }
            catch (CommunicationException)
            {
                Logger.Info("Соединение может отсутствовать");
            }
            catch (Exception ex)
            {
                Logger.Error("Соединение отсутствует", ex);
                // Any other error also closes the pooled payments client's communicator.
                if (paymentsService != null)
                {
                    paymentsService.CloseCommunicator();
                }
            }

            return false;
        }

        private void UpdateState(bool hasConnection)
        {
            try
            {
                // The outage time is set on the first failed check and kept through later
                // failures, so it marks when the outage began; a success clears it.
                if (!hasConnection)
                {
                    if (ConnectionLostTime == null)
                    {
                        ConnectionLostTime = DateTime.Now;
                    }
                }
                else
                {
                    ConnectionLostTime = null;
                }

                // Transitions are found by comparing with IsNetworkConnected, which still holds
                // the previous result because IsConnected is assigned only in finally.
                if (!IsNetworkConnected && hasConnection)
                {
                    Logger.InfoFormat("Соединение установлено через интерфейс {0}", CurrentInterface);
                    OnConnectionEstablished();
                }

                if (IsNetworkConnected && !hasConnection)
                {
                    Logger.Warn("Сетевое соединение отсутствует");
                    OnConnectionBroken();
                }

                // Payments are turned on by any success, including the first check after startup,
                // because ReceivePaymentsEnabled starts false.
                if (!ReceivePaymentsEnabled && hasConnection)
                {
                    ReceivePaymentsEnabled = true;
                    OnEnableReceivePayments();
                }
                
                // Payments stop only after an outage longer than ConnectionTimeout: with 30
                // minutes and the link lost at 10:00, checks before 10:30 keep payments on and the
                // first check after that turns them off.
                if (ReceivePaymentsEnabled && !hasConnection)
                {
                    DateTime updateTime = ConnectionLostTime ?? DateTime.Now;
                    if (updateTime.AddMinutes(NetworkSettings.ConnectionTimeout.TotalMinutes) < DateTime.Now)
                    {
                        // Waits, without a limit, for a payment in progress to finish before
                        // payments are switched off.
                        while (Utilities.PaymentProcessing.IsBusy)
                        {
                            Thread.Sleep(200);
                        }

                        ReceivePaymentsEnabled = false;
                        OnDisableReceivePayments();
                    }
                }

                // The priority timer runs only while a lower-ranked link is active and is stopped
                // once the first interface is in use again.
                if (IsSecondaryInterfaceUsed)
                {
                    if (!priorityCheckTimer.Enabled)
                    {
                        priorityCheckTimer.Start();
                    }
                }
                else
                {
                    if (priorityCheckTimer.Enabled)
                    {
                        priorityCheckTimer.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                // Assigned even if something above threw, so the flag always holds this check's
                // result.
                IsConnected = hasConnection;
            }
        }

        private void RunProcessElevated(string process, string arguments)
        {
            try
            {
                using (var p = new Process
                                   {
                                       StartInfo =
                                           {
                                               UseShellExecute = true,
                                               FileName = process,
                                               Arguments = arguments,
                                               WindowStyle = ProcessWindowStyle.Hidden
                                           }
                                   })
                {
                    // Shell execute with the runas verb asks for elevation on major version 6 and
                    // later.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        p.StartInfo.Verb = "runas";
                    }
                    p.Start();
                    // Waits for the process to exit and reads no exit code; errors when starting
                    // the process are logged.
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private string GetProcessOutput(string process, string arguments)
        {
            // Output is decoded with the code page passed to Encoding.GetEncoding.
            using (var p = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    FileName = process,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.GetEncoding(866),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
            })
            {
                p.Start();
                p.WaitForExit(100);
                // WaitForExit(100) waits only briefly, but ReadToEnd blocks until the process
                // closes its output, so the full text is returned.
                return p.StandardOutput.ReadToEnd();
            }
        }

        public void HungUpMobileConnections()
        {
            // Hangs up every active RAS connection, not only those of known modems; a failure on
            // one is logged and the rest are still tried.
            ReadOnlyCollection<RasConnection> activeConnections = RasConnection.GetActiveConnections();
            if (activeConnections != null && activeConnections.Any())
            {
                foreach (RasConnection rasConnection in activeConnections)
                {
                    try
                    {
                        rasConnection.HangUp(true);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(string.Format("Не удалось закрыть соединение {0}", rasConnection), e);
                    }
                }
            }

        }

        public void UpdateDbConnectionSettings()
        {
            // Stores three values in the kiosk configuration: the route updating flag under
            // EnableRoute, the firewall state and the newest .NET Framework found.
            UpdateConfig(KioskConfigParameters.EnableRoute, NetworkSettings.EnableRouteUpdating.ToString());
            // A null firewall state becomes an empty string through Nullable ToString, so
            // UpdateConfig skips it; a null framework string is skipped the same way.
            UpdateConfig(KioskConfigParameters.EnableFirewall, IsFirewallEnabled().ToString());
            UpdateConfig(KioskConfigParameters.NetFramework, GetNetFramework());
        }

        private void UpdateConfig(KioskConfigParameters param, string currentValue)
        {
            string oldValue = DbSettingsConfig.GetConfigValue(param);
            // Writes only when the new value is non-empty and differs from the stored one, so
            // unchanged values cause no database write.
            if (!string.IsNullOrEmpty(currentValue) && currentValue != oldValue)
            {
                Logger.InfoFormat(string.Format("Изменен параметр {0} с {1} на {2}", param, oldValue, currentValue));
                DbSettingsConfig.AddToKioskConfigSettings(param, currentValue, null);
            }
        }

        [OnBackgroundThread]
        private void CheckAndConnect(bool forcePrimaryInterface = false)
        {
            // Central check-and-reconnect step, called by both timers, Start and the RAS watcher.
            // If a check is already running or shutdown has begun, a new call returns at once
            // instead of waiting for the lock.
            if (IsConnectionInProgress || IsUninitializing)
            {
                return;
            }
            lock (connectionLocker)
            {
                // Tested again under the lock, because Uninitialize may have begun while this call
                // waited.
                if (IsUninitializing)
                {
                    return;
                }

                // Marks the check as in progress; the finally block signals the event again on
                // every path.
                connectionCheckAllowEvent.Reset();
                bool hasConnection = false;

                if (forcePrimaryInterface)
                {
                    Logger.Debug("Реинициализация сетевых подключений...");
                }

                try
                {
                    
                    // A forced run skips the test and starts with hasConnection false, so it
                    // always walks the list from the top.
                    if (!forcePrimaryInterface)
                    {
                        // On an unforced run, a working connection also marks as active the
                        // interface whose address carried it.
                        hasConnection = CheckConnectionExists(true);
                    }

                    if (!hasConnection)
                    {
                        Logger.Debug("Отсутствие соединения");
                    }

                    if (NetworkSettings.EnableRouteUpdating && hasConnection && HasInitialRoute)
                    {
                        WriteRouteData(CurrentInterfaceWrapper);
                    }

                    bool hasActiveConnections = hasConnection || Interfaces.Any(o => o.Interface.Status == NetworkStatus.Active);
                    // Reconnects only if the server is unreachable and the last check also failed,
                    // the run is forced, or no interface reports Active. A first failure while
                    // some link is still up therefore only sets previousConnectFailed, and the
                    // list walk comes on the next check.
                    if (!hasConnection && ((previousConnectFailed | forcePrimaryInterface) || !hasActiveConnections))
                    {
                        // Попытка установки соединения
                        Logger.Debug("Соединение с сетью...");

                        // The current interface is disconnected before the walk starts.
                        INetworkInterface currentDevice = CurrentInterface;
                        if (currentDevice != null)
                        {
                            currentDevice.Disconnect();
                        }

                        INetworkInterfaceWrapper[] sequence = Interfaces.ToArray();
                        // With route updating on, each failed interface is hung up before the next
                        // is tried, but only when a connected Ethernet link exists or more than
                        // one present modem not in error is available.
                        bool hangUp = NetworkSettings.EnableRouteUpdating && 
                                        (sequence.Any(o => o.Interface.Type == InterfaceType.Lan && o.Interface.Status == NetworkStatus.Active) ||
                                        sequence.Count(o => o.Interface.Type == InterfaceType.Modem && (o.Interface.Status != NetworkStatus.ConnectionError && o.Interface.DeviceIsPresent)) > 1);

                        // Tries interfaces in list order and stops at the first whose server check
                        // succeeds. Routes are written for an interface before its check, so the
                        // test runs over that interface's gateway.
                        foreach (INetworkInterfaceWrapper networkInterface in sequence)
                        {
                            if (networkInterface.Connect())
                            {
                                if (NetworkSettings.EnableRouteUpdating)
                                {
                                    WriteRouteData(networkInterface);
                                }
                                Logger.Debug("Проверка наличия соединения...");
                                // Checked without the address lookup; the loop marks this
                                // interface active itself.
                                hasConnection = CheckConnectionExists();
                                Logger.Debug(hasConnection ? "Соединение с сервером успешно" : "Не удалось соедениться с сервером");
                            }
                            if (hasConnection)
                            {
                                SetActiveInterface(networkInterface);
                                break;
                            }
                            if (hangUp)
                            {
                                networkInterface.Disconnect();
                            }
                        }
                    }

                    // Stays false after a successful check, so the next failure gets one check of
                    // grace before a reconnect.
                    previousConnectFailed = !hasConnection;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Ошибка при проверке наличия соединения. {0}", ex.Message), ex);
                    previousConnectFailed = true;
                }
                finally
                {
                    // State events, the in-progress flag and a device rescan happen after every
                    // run, whatever the outcome.
                    UpdateState(hasConnection);
                    connectionCheckAllowEvent.Set();

                    SearchForModemsAsync();
                }
            }
        }

        private bool HasInitialRoute
        {
            get
            {
                // Runs route print on every read and looks for any route whose destination
                // contains 0.0.0.0.
                string output = GetProcessOutput("route", "print 0.0.0.0");
                WindowsRoute[] routes = ParseRoutes(output);
                return routes.FirstOrDefault(r => r.Destination.Contains("0.0.0.0")) != null;
            }
        }

        public bool CheckConnectionExists(bool setActiveInterface = false)
        {
            bool condition = false;
            string address = null;

            // With NeedPing the server is asked through a WCF Ping up to two times; otherwise a
            // TCP connect to the terminal service host is tried up to five times. Every failure,
            // the last included, is followed by a 700 ms pause, so the TCP path can take about 5 ×
            // (10 s + 0.7 s) = 53.5 s when the host never answers.
            if (NetworkSettings.NeedPing)
            {
                for (int i = 0; i < 2; i++)
                {
                    condition = Ping();
                    if (condition)
                    {
                        break;
                    }
                    Thread.Sleep(700);
                }
                if (condition)
                {
                    // A ping gives no local address, so a separate TCP connect with a 1 s timeout
                    // finds it; if that fails the address stays null and no interface is marked.
                    address = CurrentIPAddress;
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    condition = ConnectionExists(out address);
                    if (condition)
                    {
                        break;
                    }
                    Thread.Sleep(700);
                }
            }
            // The active interface is set only when the caller asks for it and an address was
            // found.
            if (condition && setActiveInterface && !string.IsNullOrEmpty(address))
            {
                SetActiveInterface(address);
            }
            return condition;
        }

        private bool ConnectionExists(out string address)
        {
            return ConnectionExistsInternal(out address);
        }

        private static bool ConnectionExistsInternal(out string address, int socketTimeout = 10000)
        {
            try
            {
                // Resolves the host of TerminalServiceURL and connects an IPv4 TCP socket to its
                // port, trying the resolved addresses. On success the socket's local address is
                // returned, which shows the adapter that carried the connection.
                var uri = new Uri(NetworkSettings.TerminalServiceURL);
                IPAddress[] hostAddresses = Dns.GetHostEntry(uri.Host).AddressList;
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    IAsyncResult iar = socket.BeginConnect(hostAddresses, uri.Port, null, null);
                    // A wait that runs out throws TimeoutException, and the catch below turns that
                    // into false like any other failure, DNS errors included.
                    bool b = iar.AsyncWaitHandle.WaitOne(socketTimeout, true);
                    if (b)
                    {
                        socket.EndConnect(iar);
                        address = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Every failure gives false with a null address; the using block disposes the
                // socket on all paths.
                address = null;
                return false;
            }
        }

        private string CurrentIPAddress
        {
            get
            {
                string address;
                // Same probe with a 1 s timeout; only the address is used, and it is null on
                // failure.
                ConnectionExistsInternal(out address, 1000);
                return address;
            }
        }
     
        /// <summary>
        /// Starts false and is changed only by UpdateState.
        /// </summary>
        public bool ReceivePaymentsEnabled { get; private set; }

        public static bool? IsFirewallEnabled()
        {
            try
            {
                // Reads EnableFirewall from the standard firewall profile. A missing key gives
                // false; an exception, such as a value that is not an int, falls back to the COM
                // firewall manager.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile"))
                {
                    return (int?)key?.GetValue("EnableFirewall") == 1;
                }
            }
            catch
            {
                return GetFirewallStatusWinAPI();
            }
        }

        private static bool? GetFirewallStatusWinAPI()
        {
            try
            {
                // Asks the HNetCfg.FwMgr COM object for the current profile's state; null when it
                // cannot be created or read.
                var manager = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                return manager.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch
            {
                return null;
            }
        }

        private static string GetNetFramework()
        {
            try
            {
                // Takes the subkey names under NDP, drops the first character and parses the rest
                // as numbers: v2.0, v3.5 and v4 give 2, 3.5 and 4, and the largest is reported.
                // Names that don't parse are skipped; if none parse, First throws and the method
                // returns null.
                string[] keyNames = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP").GetSubKeyNames();
                var versions = new List<double>();

                foreach (string keyName in keyNames)
                {
                    double version;
                    if (double.TryParse(keyName.Remove(0, 1), NumberStyles.Any, CultureInfo.InvariantCulture, out version))
                    {
                        versions.Add(version);
                    }
                }

                double latestVersion = versions.OrderByDescending(v => v).First();
                return string.Format(".NET Framework {0}", latestVersion);
            }
            catch
            {
                return null;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the test and the
            // call cannot turn it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        /// <summary>
        /// Sum of the interface counters at the last write, the baseline for the next difference.
        /// </summary>
        long previousTrafficUsage;
        private IDBTrafficManager idbTrafficManager;
        private static SettingsManager settingsManager;

        private void UpdateTrafficUsage()
        {
            try
            {
                long currentTrafficUsage = CurrentInterfaceTrafficUsage;
                long differenceTrafficUsage;
                // The difference since the last write is stored under the current UTC hour. If the
                // sum went down, the whole current value is taken instead: a previous 8,000 and a
                // current 3,000 store 3,000, while 3,000 followed by 5,000 stores 2,000.
                if (previousTrafficUsage > currentTrafficUsage)
                {
                    differenceTrafficUsage = currentTrafficUsage;
                }
                else
                {
                    differenceTrafficUsage = currentTrafficUsage - previousTrafficUsage;
                }
                previousTrafficUsage = currentTrafficUsage;
                IdbTrafficManager.UpdateTrafficByPeriod(CurrentTrafficPeriod, differenceTrafficUsage);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message, ex);
            }
        }
    }
}
