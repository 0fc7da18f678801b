/*
 * Declares the shared core of the partial TerminalDbLayer class that implements the kiosk's
 * database interfaces. It holds the connection, lock and logger used by every query method.
 */
using System.Data.SQLite;
using Interfaces;
using Interfaces.DB;
using log4net;
using Garvifen.Common.Helpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDBBannerManager, IDBBillsManager,
        IDBCassetteManager, IDBKioskDeviceManager, IDBEventManager, IExecuteQuery, IDBKioskData, IDBKioskLockManager,
        IDBLanguageManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext, IDBPaymentManager,
        IDBAdvertisementManager, IDBRequestCacheManager, IRestoreDatabasePassword, IDBServiceManager, IDBSettingsConfig,
        IDBStatisticManager, IDBSurveyManager, IDBTrafficManager, IDBUserManager, ITerminalDbLayer, IDBManager,
        IInitializable, IDBTerminalDataProvider, IDBKioskEventManager
    {
        /// <summary>
        /// GetButtonInfos and the Groups getter serialize their queries on this object.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Shared by every query. Being get-only, it can be assigned only in a constructor or
        /// initializer.
        /// </summary>
        protected SQLiteConnection Connection { get; }

        /// <summary>
        /// Static logger that catch blocks write errors to before they rethrow or swallow them.
        /// </summary>
        public static readonly ILog Logger = TerminalServiceLog.Logger;
    }
}
