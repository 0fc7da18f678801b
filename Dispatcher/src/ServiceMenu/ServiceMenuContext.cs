/*
 * Holds the signed-in service-menu user as a single, lazily created instance. Creation is guarded
 * by a lock; property access is not.
 */
namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Контекст авторизованного пользователя сервисного меню.
    /// </summary>
	internal class ServiceMenuContext
	{
	    private static readonly object Locker = new object();

		private static ServiceMenuContext instance;

		public static ServiceMenuContext Instance {
			get
			{
				lock (Locker)
				{
				    return instance ?? (instance = new ServiceMenuContext());
				}
			} 
		}

	    private ServiceMenuContext()
		{
			IsSystemUser = false;

			// A new instance starts as a non-system user with ID 0 and an empty login and name.
			UserID = 0;
			UserLogin = string.Empty;
			UserName = string.Empty;
		}

		public bool IsSystemUser { get; set; }

		public int UserID { get; set; }

		public string UserLogin { get; set; }

		public string UserName { get; set; }

		public string UserEmail { get;set; }

        /// <summary>
        /// Значение поля "Профиль вывода операций в ДТ"
        /// для пользователей из группы "Диспетчер".
        /// </summary>
		public int? UserGroupProfileId { get; set; }

        /// <summary>
        /// Признак работы в режиме "Только опрос"
        /// </summary>
	    public bool? IsOnlySurvey { get; set; }

		/// <summary>
		/// Resets the identity fields to the constructor's values; UserEmail, UserGroupProfileId
		/// and IsOnlySurvey keep their current values.
		/// </summary>
		public void Clear()
		{
			IsSystemUser = false;

			UserID = 0;
			UserLogin = string.Empty;
			UserName = string.Empty;
		}
	}
}
