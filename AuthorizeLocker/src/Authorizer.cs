/*
 * The service-menu login gate over the EVENT_LOG records of IDBAuthorizeManager. Each failed login
 * is saved; once MaxFailedAttempts of them stand since the last lock or the end of the last unlock
 * (and within the 120 minutes the database looks back), a lock is saved and the login stays closed
 * until the lock runs out or an unlock (the server's command) is recorded after it.
 */
using System;
using Interfaces.Authorizer;
using Interfaces.DB;

namespace AuthorizeLocker
{
    public class Authorizer : IAuthorizer
    {
        /// <summary>
        /// Неуспешных попыток входа до блокировки.
        /// </summary>
        public const int MaxFailedAttempts = 3;

        private readonly IDBAuthorizeManager authorizeManager;
        /// <summary>
        /// The state the last check found, so LockStarted and LockReleased are raised on a change.
        /// </summary>
        private bool locked;

        public Authorizer(IDBAuthorizeManager authorizeManager)
        {
            this.authorizeManager = authorizeManager;
        }

        public event EventHandler LockStarted;
        public event EventHandler LockReleased;

        public bool IsUnlocked
        {
            get { return !IsLoginLocked(); }
        }

        /// <summary>
        /// The end of the lock in force, DateTime.MinValue when there is none.
        /// </summary>
        public DateTime BlockedTo
        {
            get
            {
                var activeLock = ActiveLock();
                return activeLock == null ? DateTime.MinValue : activeLock.TimeLockedTo;
            }
        }

        /// <summary>
        /// Runs the check of the entered credentials unless the login is locked; a failed check is
        /// saved and may start a lock.
        /// </summary>
        public bool Login(Func<bool> action)
        {
            if (IsLoginLocked())
                return false;
            if (action())
                return true;

            authorizeManager.SaveAttempt(null);
            var failedAttempts = GetFailedAttempts();
            if (failedAttempts >= MaxFailedAttempts)
            {
                authorizeManager.CreateLock(failedAttempts);
                IsLoginLocked();
            }
            return false;
        }

        public bool IsLoginLocked()
        {
            var isLocked = ActiveLock() != null;
            if (isLocked != locked)
            {
                locked = isLocked;
                var handler = isLocked ? LockStarted : LockReleased;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            return isLocked;
        }

        /// <summary>
        /// Failed logins that count towards a lock: those after the last lock and after the end of
        /// the last unlock, within the lock's span.
        /// </summary>
        public int GetFailedAttempts()
        {
            var lookFrom = DateTime.Now.AddMinutes(-ServiceMenuLocker.LockMinutes);
            var lastLock = authorizeManager.GetLastLocker();
            if (lastLock != null && lastLock.TimeOccurred > lookFrom)
                lookFrom = lastLock.TimeOccurred;
            var lastUnlock = authorizeManager.GetLastUnlocker();
            if (lastUnlock != null && lastUnlock.TimeUnlockedTo > lookFrom)
                lookFrom = lastUnlock.TimeUnlockedTo;
            return authorizeManager.GetFailedAttempts(lookFrom);
        }

        /// <summary>
        /// The last lock while it lasts, unless an unlock was recorded after it.
        /// </summary>
        private ILock ActiveLock()
        {
            var lastLock = authorizeManager.GetLastLocker();
            if (lastLock == null || !lastLock.IsActive)
                return null;
            var lastUnlock = authorizeManager.GetLastUnlocker();
            return lastUnlock != null && lastUnlock.TimeOccurred >= lastLock.TimeOccurred ? null : lastLock;
        }
    }
}
