/*
 * Gives the rest of the kiosk one static access point to each database service interface. Every
 * property resolves its interface from DependencyManager on first read, keeps it in a private
 * static field and returns that instance afterwards, so all callers share one object per
 * interface. Nothing is resolved until a property is read. A null result is not kept, so the next
 * read asks DependencyManager again.
 */
using Interfaces.DB;
using Utilities;

namespace Dispatcher.Context
{
	/// <summary>
	/// Класс-контекст для класса, взаимодействующего с БД
	/// </summary>
	public static class DBContext
	{
		/// <summary>
		/// Поле с экземпляром обьекта работающего с базой данных платежного киоска
		/// </summary>
		private static IDBKioskData _kioskData;
		/// <summary>
		/// Поле с экземпляром обьекта для работы с авторизацией в системе
		/// </summary>
		private static IDBAuthorizeManager _authorizeData;
		/// <summary>
		/// Поле с экземпляром обьекта работающего с базой данных чеков
		/// </summary>
		private static IDBPaymentContext _paymentContext;
		/// <summary>
		/// Поле с экземпляром обьекта для работы с администраторами системы 
		/// </summary>
		private static IDBUserManager _userManager;
		/// <summary>
		/// Поле с экземпляром обьекта для работы с платежными событиями
		/// </summary>
		private static IDBEventManager _eventManager;
		/// <summary>
		/// Поле с экземпляром обьекта обеспечивающего работу с запросами dispatcher-can
		/// </summary>
		private static IDBManager _dbManager;
		/// <summary>
		/// Поле с экземпляром обьекта обеспечивающего работу с сервисами и сущностями КП
		/// </summary>
		private static IDBServiceManager _serviceManager;
		/// <summary>
		/// Поле с экземпляром обьекта обеспечивающего работу со списками рекламы
		/// </summary>
		private static IDBMultimediaManager _multimediaManager;
		/// <summary>
		/// Поле с экземпляром обьекта обеспечивающего работу со списком провайдеров и свойств для провайдера 
		/// </summary>
		private static IDBSettingsConfig _settingsConfigManager;

		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса KioskData
		/// </summary>
		public static IDBKioskData KioskData
		{
			get
			{
				// Every property here follows the same pattern: the ?? assignment runs Resolve
				// only while the field is null. The first read resolves and stores the object, and
				// the second read skips Resolve.
				return _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для менеджера авторизации
		/// </summary>
		public static IDBAuthorizeManager AuthorizeManager
		{
			get
			{
				return _authorizeData ?? (_authorizeData = DependencyManager.Resolve<IDBAuthorizeManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса PaymentContext
		/// </summary>
		public static IDBPaymentContext PaymentContext
		{
			get
			{
				// The receipt display reads this for the last payment, that payment's receipt
				// markup and its child payments.
				return _paymentContext ?? (_paymentContext = DependencyManager.Resolve<IDBPaymentContext>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса UserManager
		/// </summary>
		public static IDBUserManager UserManager 
		{
			get
			{
				return _userManager ?? (_userManager = DependencyManager.Resolve<IDBUserManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса EventManager
		/// </summary>
		public static IDBEventManager EventManager 
		{
			get
			{
				return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса DBManager
		/// </summary>
		public static IDBManager DBManager
		{
			get
			{
				return _dbManager ?? (_dbManager = DependencyManager.Resolve<IDBManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса ServiceManager
		/// </summary>
		public static IDBServiceManager ServiceManager 
		{
			get
			{
				return _serviceManager ?? (_serviceManager = DependencyManager.Resolve<IDBServiceManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса MultimediaManager
		/// </summary>
		public static IDBMultimediaManager MultimediaManager
		{
			get
			{
				return _multimediaManager ?? (_multimediaManager = DependencyManager.Resolve<IDBMultimediaManager>());
			}
		}
		/// <summary>
		/// Свойство-контейнер с методами для сущнотей класса SettingsConfigManager
		/// </summary>
		public static IDBSettingsConfig SettingsConfigManager
		{
			get
			{
				// This is not the same object as ModuleContext.SettingsManager: this one resolves
				// the IDBSettingsConfig interface, while that one resolves the SettingsManager
				// class.
				return _settingsConfigManager ?? (_settingsConfigManager = DependencyManager.Resolve<IDBSettingsConfig>());
			}
		}
	}
}
