/*
 * A static access point, visible only inside this assembly, to the kiosk's working modules such as
 * connections, payments, settings, client data, UI and statistics. Most properties resolve their
 * interface from DependencyManager on first read and cache it in the matching private field below,
 * so later reads share one instance. A null result is not cached, so it is resolved again on the
 * next read. A few properties break the pattern: the cash validator is resolved on every read, and
 * the connection watcher is built here rather than resolved. Settings and AllVariables derive
 * their values from other properties and fall back when those are null.
 */
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.Repository;
using Interfaces.RequisitesValidation;
using Interfaces.UI;
using SettingsConfig;
using Utilities;
using Interfaces.Statistic;

namespace Dispatcher.Context
{
	/// <summary>
	/// Класс, используемый для взаимодействия c модулями.
	/// </summary>
	internal static class ModuleContext
	{
		/// <summary>
		/// Возвращает модуль для управления соединением.
		/// </summary>
		public static IConnectionManager ConnectionManager
		{
			get
			{
				// This is the standard lazy read: Resolve runs only while the field is still null.
				return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>());
			}
		}

		/// <summary>
		/// Возвращает модуль с методами для управления JsonKioskController.
		/// </summary>
		public static IRemoteController RemoteController
		{
			get
			{
				return remoteController ?? (remoteController = DependencyManager.Resolve<IRemoteController>());
			}
		}

		/// <summary>
		/// Возвращает модуль с методами для работы с принятием платежей, непринятых платежей, валидатора и т.п.
		/// </summary>
		public static IPaymentsReceiver PaymentsReceiver
		{
			get
			{
				// The print and payment-notification commands call into this module.
				return paymentsReceiver ?? (paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());
			}
		}

		/// <summary>
		/// Возвращает модуль с методами для работы с инкассацией
		/// </summary>
		public static IEncashmentManager EncashmentManager
		{
			get
			{
				return encashmentManager ?? (encashmentManager = DependencyManager.Resolve<IEncashmentManager>());
			}
		}

		/// <summary>
		/// Возвращает модуль с методами для работы с купюроприемником
		/// </summary>
		public static ICashValidator CashValidator
		{
			get
			{
				// There is no cached field here, so every read calls Resolve. Whether callers get
				// the same validator depends on how DependencyManager registers it.
				return DependencyManager.Resolve<ICashValidator>();
			}
		}

		/// <summary>
		/// Свойство, которое возвращает settingsManager
		/// </summary>
		public static SettingsManager SettingsManager
		{
			get
			{
				// The SettingsManager class is resolved directly rather than through an interface;
				// Settings below falls back when this yields null.
				return settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsManager>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает закэшированные настройки терминала
		/// </summary>
		public static Settings Settings
		{
			get
			{
				// Reading the manager once into a local means the null check and the Settings read
				// use the same instance.
				var sm = SettingsManager;
				// With no manager, a new default Settings is built on every read, so values
				// written to it are not kept between reads.
				return sm == null ? new Settings() : sm.Settings;
			}
		}

		/// <summary>
		/// Свойство, которое возвращает данный контекст собранных данных клиента.
		/// </summary>
		public static IClientServiceContext ClientServiceContext
		{
			get
			{
				// VariableCachedData keeps its per-type cache in this context's variable store,
				// and AllVariables below reads through it.
				return clientServiceContext ?? (clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает менеджер для построения контекста собранных данных клиента, 
		/// а так же менеджер для выполнения HTTP-запросов на МПС.
		/// </summary>
		public static IClientServiceManager ClientServiceManager
		{
			get
			{
				return clientServiceManager ?? (clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает хранилище параметров запросов, собранных данных клиента и т.п.
		/// </summary>
		public static IServiceVariableProxy AllVariables
		{
			get
			{
				// Returns null instead of throwing when no client service context resolves, so
				// callers of AllVariables must handle null.
				return ClientServiceContext != null ? ClientServiceContext.AllVariables : null;
			}
		}

		/// <summary>
		/// Свойство, которое возвращает менеджер пользовательского интерфейса.
		/// </summary>
		public static IUIManager UIManager
		{
			get
			{
				return uiManager ?? (uiManager = DependencyManager.Resolve<IUIManager>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает словарь с шаблонами элементов, которые можно использовать.
		/// </summary>
		public static IServiceDictionary ServiceDictionary
		{
			get
			{
				return serviceDictionary ?? (serviceDictionary = DependencyManager.Resolve<IServiceDictionary>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает кэширующий менеджер изображений
		/// </summary>
		public static ICachedImageRepository CachedImageRepository
		{
			get
			{
				return cachedImageRepository ?? (cachedImageRepository = DependencyManager.Resolve<ICachedImageRepository>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает контекст по работе со словарями импортированных терминалом услуг
		/// </summary>
		public static ILanguageContext LanguageContext
		{
			get
			{
				return languageContext ?? (languageContext = DependencyManager.Resolve<ILanguageContext>());
			}
		}

		/// <summary>
		/// Свойство, которое возвращает класс для валидации введенного клиентом значения.
		/// </summary>
		public static IRequisitesValidator RequisitesValidator
		{
			get
			{
				return requisitesValidator ?? (requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());
			}
		}

		/// <summary>
		/// Свойство, возвращающее наблюдателя за состоянием связи с модулями пополнения КИ
		/// </summary>
		public static ConnectionBrokenWatcher ConnectionBrokenWatcher
		{
			get
			{
				// The watcher is created directly with its parameterless constructor, not through
				// DependencyManager. The first read creates it and later reads reuse it.
				return connectionBrokenWatcher ?? (connectionBrokenWatcher = new ConnectionBrokenWatcher());
			}
		}
		/// <summary>
		/// Свойство, которое возвращает менеджер статистики
		/// </summary>
		public static IStatisticAccounter StatisticAccounter
		{
			get
			{
				return statisticAccounter ?? (statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>());
			}
		
		}
		/// <summary>
		/// Свойство, которое возвращает модуль для шифрования
		/// </summary>
		public static ICryptoSystem CryptoSystem
		{
			// The same lazy pattern, written on one line.
			get { return cryptoSystem ?? (cryptoSystem = DependencyManager.Resolve<ICryptoSystem>()); }
		}

		#region fields

		/// <summary>
		/// Поле, содержащее закэшированный модуль для управления соединением.
		/// </summary>
		private static IConnectionManager connectionManager;

		/// <summary>
		/// Поле, содержащее закэшированный модуль с методами для управления JsonKioskController.
		/// </summary>
		private static IRemoteController remoteController;

		/// <summary>
		/// Поле, содержащее закэшированный модуль с методами для работы с принятием платежей, непринятых платежей, валидатора и т.п.
		/// </summary>
		private static IPaymentsReceiver paymentsReceiver;

		/// <summary>
		/// Поле, содержащее закэшированный модуль с методами для работы c инкассацией
		/// </summary>
		private static IEncashmentManager encashmentManager;

		/// <summary>
		/// Поле которое содержит закэшированный менеджер настроек
		/// </summary>
		private static SettingsManager settingsManager;

		/// <summary>
		/// Поле, содержащее данные о собранных данных клиента
		/// </summary>
		private static IClientServiceContext clientServiceContext;

		/// <summary>
		/// Поле, содержащее закэшированный менеджер для построения контекста собранных данных клиента
		/// </summary>
		private static IClientServiceManager clientServiceManager;

		/// <summary>
		/// Поле, содержащее закэшированный менеджер пользовательского интерфейса.
		/// </summary>
		private static IUIManager uiManager;

		/// <summary>
		/// Поле, содержащее закэшированый словарь с шаблонами элементов, которые можно использовать.
		/// </summary>
		private static IServiceDictionary serviceDictionary;

		/// <summary>
		/// Поле, содержащее закэшированный кэширующий менеджер изображений.
		/// </summary>
		private static ICachedImageRepository cachedImageRepository;

		/// <summary>
		/// Поле, содержащее закэшированный контекст по работе со словарями импортированных терминалом услуг.
		/// </summary>
		private static ILanguageContext languageContext;

		/// <summary>
		/// Поле, содержащее закэшированный класс для валидации введенного клиентом значения.
		/// </summary>
		private static IRequisitesValidator requisitesValidator;

		/// <summary>
		/// Поле, содержащее наблюдателя за состоянием связи с модулями пополнения КИ
		/// </summary>
		private static ConnectionBrokenWatcher connectionBrokenWatcher;

		/// <summary>
		/// Поле, содержащее закэшированный менеджер статистики
		/// </summary>
		private static IStatisticAccounter statisticAccounter;
		/// <summary>
		/// Поле, содержащее закэшированный shifrator
		/// </summary>
		private static ICryptoSystem cryptoSystem;
		#endregion
	}
}
