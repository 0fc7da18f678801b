/*
 * Keeps kiosk lock records: it lists the unclosed ones, closes all of them and returns an int,
 * marks them sent or needing closure, and inserts new ones.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBKioskLockManager
    {
        IList<KioskLosk> NotClosedKioskLocks { get; }
        int CloseAllKioskLocks();

        void MarkKioskLockAsSent(long kioskLoskId);

        void MarkKioskLockNeedToClose(double kioskLoskId);

        void InsertKioskLock(long kioskLockId, int serviceId);
    }
}
