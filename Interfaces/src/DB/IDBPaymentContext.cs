/*
 * Payments and cassettes of the kiosk database seen as one store, with the marking of kiosk locks
 * as sent: what the payment receiver, encashment and the pages need from the database.
 */
namespace Interfaces.DB
{
    public interface IDBPaymentContext : IDBPaymentManager, IDBCassetteManager, IDBKioskLockManager
    {
    }
}
