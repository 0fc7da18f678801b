/*
 * Fills the static DependencyManager container with the kiosk's services, then starts them.
 * RegisterDependencies binds each interface either to one shared instance or to a delegate. Some
 * delegates return the same object each time, some read a property when they run, and some build a
 * new object. Initialize first queues every ILoader type in this assembly onto the thread pool
 * without waiting. It then initializes each registered IInitializable in ascending InitPriority.
 * The initializables field remembers that set, so Uninitialize can stop the same modules in
 * descending priority; registration must happen before Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AdvertisementMonitor;
using BarCodeDesigner;
using ClientServices;
using DigitalSignatureProvider;
using DigitalSignatureProvider.Interfaces;
using EventsSender;
using Interfaces;
using Interfaces.DB;
using Interfaces.ClientService;
using Interfaces.Modules;
using Interfaces.Network.Loader;
using Interfaces.Printers;
using Interfaces.Repository;
using Interfaces.Language;
using log4net;
using Network;
using Network.Downloaders;
using PaymentModules;
using PaymentModules.Encashment.Facotory;
using PrintersManager;
using Repositories;
using Repositories.Dictionary;
using Repositories.Group;
using Repositories.Image;
using Repositories.Language;
using SettingsConfig;
using Statistic;
using Utilities;
using Watchers;
using Interfaces.RequisitesValidation;
using Interfaces.PaymentReceiver;
using Interfaces.CashValidator;
using Interfaces.UI;
using Interfaces.Statistic;
using Interfaces.ServiceGroup;
using RemoteController;

namespace AppConfigurator
{
    /// <summary>
    /// Регистрация и инициализация всех зависимостей приложения с использованием
    /// DependencyManager.
    /// </summary>
    public static class DependencyConfigurator
    {
        private static readonly ILog Logger = LogManager.GetLogger( "AppConfigurator" );
        /// <summary>
        /// Holds the modules found by the last InitializeInner call. It stays null until Initialize
        /// runs, and Uninitialize reads it.
        /// </summary>
        private static IInitializable[] initializables;

        /// <summary>
        /// Первоначально зарегистрировать все зависимости сущностей.
        /// </summary>
        public static void Register(IUIManager uiManager)
        {
            RegisterDependencies(uiManager);
        }

        public static void RegisterAndInitialize(IUIManager uiManager)
        {
            // Registration must come first, because InitializeInner only sees dependencies already
            // in the container.
            Register( uiManager );
            Initialize();
        }

        public static void Initialize()
        {
            // RunLoaders returns as soon as the loaders are queued, so modules may be initialized
            // while languages and the service dictionary are still loading.
            RunLoaders();
            InitializeInner();
        }

        /// <summary>
        /// Деинициализировать все зависимости.
        /// </summary>
        public static void UnregisterAndUninitialize()
        {
            Uninitialize();
        }

        /// <summary>
        /// Запустить инициализаторы всех зависимостей
        /// </summary>
        /// <remarks>
        /// Этот метод необходимо вызывать тогда,
        /// когда все сущности зарегистрированы.
        /// </remarks>
        private static void InitializeInner()
        {
            // Any earlier snapshot is replaced, so a later Uninitialize only covers modules found
            // by the latest Initialize.
            initializables = DependencyManager.DependenciesOfType<IInitializable>().ToArray();

            // Lower priorities start first. For example, modules with priorities 5, 1 and 3 start
            // in the order 1, 3, 5. OrderBy is stable, so modules with equal priorities keep the
            // order in which DependenciesOfType returned them.
            foreach (var initializable in initializables.OrderBy(o => o.InitPriority))
            {
                // Modules that already report IsInitialized are skipped, so calling Initialize
                // again does not start them twice.
                if (!initializable.IsInitialized)
                {
                    Logger.DebugFormat("Инициализация модуля {0}", initializable);
                    initializable.Initialize();
                    Logger.DebugFormat("Модуль {0} инициализирован", initializable);
                }
            }
        }

        /// <summary>
        /// Деинициализировать все зависимости.
        /// </summary>
        private static void Uninitialize()
        {
            // If Initialize never ran, there is nothing to stop and the call does nothing.
            if (initializables != null)
            {
                // Modules stop in the reverse of their start order. Modules started with
                // priorities 1, 3 and 5 stop as 5, 3, 1.
                foreach (var initializable in initializables.OrderByDescending(o => o.InitPriority))
                {
                    // Only modules that report being initialized are stopped.
                    if (initializable.IsInitialized)
                    {
                        initializable.Uninitialize();
                    }
                }
            }
        }

        /// <summary>
        /// Регистрация всех зависимостей
        /// </summary>
        public static void RegisterDependencies(IUIManager uiManager)
        {
            // RegisterDependencies настроек
            var settingsManager = new SettingsManager();
            DependencyManager.RegisterDependency(settingsManager);
            // The delegate reads settingsManager.Settings each time it runs, not once at
            // registration.
            DependencyManager.RegisterDependency(() => settingsManager.Settings);

            // Register legacy printers
            var oldPrinterFactory = new Printers.PrinterFactory();
            // Register new printers
            var newPrinterFactory = new PrintersManager.PrinterFactory();
            // Both factories are built up front. The UsePrinterManager flag is checked each time
            // the delegate runs, so changing the setting switches factories without registering
            // again.
            DependencyManager.RegisterDependency<IPrinterFactory>(
                () => settingsManager.Settings.PrintersSettings.UsePrinterManager
                    ? newPrinterFactory
                    : (IPrinterFactory)oldPrinterFactory
            );
            // The provider is the private class at the end of this type.
            DependencyManager.RegisterDependency<IInstalledPrinterProvider>(new InstalledPrinterProvider());

            var clientServiceManager = new ClientServiceManager();
            DependencyManager.RegisterDependency<IClientServiceManager>(clientServiceManager);
            var clientServiceContext = new ClientServiceContext();
            DependencyManager.RegisterDependency<IClientServiceContext>(clientServiceContext);
            // NCPContext is read once here, so this binding holds whatever object the context had
            // at registration.
            DependencyManager.RegisterDependency<INCPContext>(clientServiceContext.NCPContext);
            // The delegate returns the manager's CurrentItem at the moment it runs, so the result
            // follows whichever client service is current.
            DependencyManager.RegisterDependency<IClientService>(() => clientServiceManager.CurrentItem);

            // Интерфейс для взаимодействия с xml-документом, который храним в памяти и синхронизируем с сервером
            var serviceDictionary = new XmlServiceDictionary();

            // The same XmlServiceDictionary object is behind both interfaces.
            // ServiceDictionaryLoader loads the shared document through IServiceDictionary.
            DependencyManager.RegisterDependency<IServiceDictionary>(serviceDictionary);
            DependencyManager.RegisterDependency<IServiceParametersProvider>(serviceDictionary);
            // Менеджер интернет-соединения между сервером и терминалом
            DependencyManager.RegisterDependency<IConnectionManager>(new ConnectionManager());
            DependencyManager.RegisterDependency<IPaymentsSender>(new PaymentsSender.PaymentsSender());

            DependencyManager.RegisterDependency<IEventsSender>(new EventsSender.EventsSender());
            DependencyManager.RegisterDependency<IMultimediaDownloader>(new Downloader());
            var remoteController = new RemoteController.RemoteController();
            DependencyManager.RegisterDependency<IRemoteController>(remoteController);
            // What the server's service updates bring reaches the service dictionary and the
            // services pages. (ServiceParamsUpdated is raised only through a callback nothing
            // posts.)
            remoteController.ServicesUpdated += (sender, e) =>
            {
                serviceDictionary.Reload();
                uiManager.UpdateServiceView();
            };

            // Менеджер связи с модулем купюроприемника
            var paymentsReceiver = new Garvifen.Terminal.Modules.PaymentsReceiver();
            DependencyManager.RegisterDependency<IPaymentsReceiver>(paymentsReceiver);

            // Менеджер связи с модулем купюроприемника
            DependencyManager.RegisterDependency<ICashValidator>(() => paymentsReceiver.Validator);
            DependencyManager.RegisterDependency<IBaseCashValidator>(() => paymentsReceiver.Validator);

            // Менеджер разграничения прав показа элементов интерфейса
            DependencyManager.RegisterDependency<IUIManager>(uiManager);
            DependencyManager.RegisterDependency<IEncashmentManager>(new EncashmentManager());

            // База данных
            Garvifen.Terminal.Modules.TerminalDbLayer dbManager;
            Garvifen.Terminal.Modules.ITerminalDbLayer terminalDbLayer;
            // With no terminal certificate, DummyTerminalDbLayer is used instead of
            // TerminalDbLayer behind every database interface registered below except IDBManager.
            if (Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate() == null)
                terminalDbLayer = new Garvifen.Terminal.Modules.DummyTerminalDbLayer();
            else
                terminalDbLayer = new Garvifen.Terminal.Modules.TerminalDbLayer();
            // IDBManager always gets a TerminalDbLayer: the same one when there is a certificate (a
            // second layer would re-key the file under the connection the layers share), its own
            // otherwise.
            dbManager = terminalDbLayer as Garvifen.Terminal.Modules.TerminalDbLayer ?? new Garvifen.Terminal.Modules.TerminalDbLayer();

            // One terminalDbLayer object serves all of the interfaces from here through
            // IDBLogsManager.
            DependencyManager.RegisterDependency<IDBSettingsConfig>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBManager>(dbManager);
            DependencyManager.RegisterDependency<IDBServiceManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBServerAddressManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBKioskLockManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBLanguageManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBTrafficManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBMultimediaManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBSurveyManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBStatisticManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBPaymentManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBCassetteManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBAdvertisementManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBBannerManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBEventManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBKioskEventManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBKioskDeviceManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBKioskData>(terminalDbLayer);
            DependencyManager.RegisterDependency<IExecuteQuery>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBPaymentContext>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBTerminalDataProvider>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBUserManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBRequestCacheManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBBillsManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBAuthorizeManager>(terminalDbLayer);
            DependencyManager.RegisterDependency<IDBLogsManager>(terminalDbLayer);

            // сущность статистики
            // Подсчет статистики в течение смены
            DependencyManager.RegisterDependency<IStatisticAccounter>(new StatisticsManager());
            // Сервис подписи статистики
            DependencyManager.RegisterDependency<ICryptoSystem>(new StatisticsManager());
            // Сервис проверки реквизитов
            DependencyManager.RegisterDependency<IRequisitesValidator>(new RequisitesValidator());


            DependencyManager.RegisterDependency<IBannerRepository>(new BannerRepository());
            DependencyManager.RegisterDependency<ICachedImageRepository>(new CachedImageRepository());
            DependencyManager.RegisterDependency<ILanguageContext>(new LanguageContext());
            DependencyManager.RegisterDependency<IGroupDictionary>(new XmlGroupDictionary());

            // Менеджер плеера, который показывает рекламу
            DependencyManager.RegisterDependency<IAdvertisementPlayer>(new AdvertisementMonitor.AdvertisementPlayer());

            DependencyManager.RegisterDependency<IBNCController>(new BNCController.BNCController());

            // Each run of this delegate builds a new BannerProvider. The same holds for CheckPrint
            // and XmlCheckPrint below.
            DependencyManager.RegisterDependency<IBannerProvider>(() => new BannerProvider());

            // Наблюдатель за свободным местом
            DependencyManager.RegisterDependency<IFreeSpaceWatcher>(new FreeSpaceWatcher());
            DependencyManager.RegisterDependency<ICheckPrint>(() => new CheckPrint());
            DependencyManager.RegisterDependency<IXmlCheckPrint>(() => new XmlCheckPrint());


            // The authorize manager must be resolved after its registration above. It is resolved
            // once here and shared by every Authorizer the delegate below creates.
            var dbAuthorizeManager = DependencyManager.Resolve<IDBAuthorizeManager>();
            DependencyManager.RegisterDependency<Interfaces.Authorizer.IAuthorizer>(() => new AuthorizeLocker.Authorizer(dbAuthorizeManager));

            DependencyManager.RegisterDependency<IBinarySerializer>(() => new BinarySerializer());
            // The serializer is resolved once, and that one object is passed to every signature
            // provider the next delegate builds.
            var binarySerializer = DependencyManager.Resolve<IBinarySerializer>();
            DependencyManager.RegisterDependency<IDigitalSignatureProvider>(() => new GarvifenSignatureProvider(binarySerializer));

            // MoneyBag factories, encashment check factories and barcode designers are all built
            // as new objects each time their delegate runs.
            DependencyManager.RegisterDependency<IFactory<MoneyBag>>(() => new MoneyBagFactory());

            DependencyManager.RegisterDependency<IEncashmentCheckFactory>(() => new EncashmentCheckFactory());

            DependencyManager.RegisterDependency<IBarCodeDesigner>(() => new NorviliaFlatBarCodeDesigner());
        }

        /// <summary>
        /// Запускаем все необходимые загрузчики для наполнения памяти терминала необходимыми предметами
        /// Все загрузчики работают в отдельных потоках
        /// </summary>
        private static void RunLoaders()
        {
            var iLoader = typeof(ILoader);

            // Only this assembly is scanned. Interfaces are excluded, and every other type that
            // implements ILoader counts as a loader.
            var loaderTypes = Assembly.GetAssembly(typeof(DependencyConfigurator))
                .GetTypes()
                .Where(type => !type.IsInterface && iLoader.IsAssignableFrom(type));
            foreach (var loaderType in loaderTypes)
            {
                // Each loader type is created through its parameterless constructor.
                var loader = (ILoader) Activator.CreateInstance(loaderType);
                // The work item is queued and never awaited, so Load runs at some later time on a
                // pool thread. The loader variable is declared inside the loop, so each work item
                // holds its own loader.
                ThreadPool.QueueUserWorkItem(w => loader.Load());
            }
        }

        /// <summary>
        /// Gives the IInstalledPrinterProvider registration access to the printer list.
        /// </summary>
        private class InstalledPrinterProvider : IInstalledPrinterProvider
        {
            public List<IInstalledPrinter> AvailablePrinters
            {
                // The list is fetched again on every read, so it is never cached.
                get { return Printers.Other.InstalledPrinter.GetList(); }
            }
        }
    }
}
