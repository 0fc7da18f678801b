/*
 * The whole kiosk database contract in one type: every DB interface that the configurator registers
 * one object for, and IDBManager. TerminalDbLayer and DummyTerminalDbLayer implement it.
 */
using Interfaces;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    public interface ITerminalDbLayer : IDBSettingsConfig, IDBServiceManager, IDBServerAddressManager, IDBKioskLockManager,
        IDBLanguageManager, IDBTrafficManager, IDBMultimediaManager, IDBSurveyManager, IDBStatisticManager,
        IDBPaymentManager, IDBCassetteManager, IDBAdvertisementManager, IDBBannerManager, IDBEventManager,
        IDBKioskEventManager, IDBKioskDeviceManager, IDBKioskData, IExecuteQuery, IDBPaymentContext,
        IDBTerminalDataProvider, IDBUserManager, IDBRequestCacheManager, IDBBillsManager, IDBAuthorizeManager,
        IDBLogsManager, IDBManager, IInitializable
    {
    }
}
