/*
 * Everything the events sender takes from the kiosk database and marks as sent afterwards: kiosk
 * locks, statistics, survey votes, traffic, devices and the event log.
 */
namespace Interfaces.DB
{
    public interface IDBKioskEventManager : IDBKioskLockManager, IDBStatisticManager, IDBSurveyManager,
        IDBTrafficManager, IDBKioskDeviceManager, IDBEventManager
    {
    }
}
