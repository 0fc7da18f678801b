/*
 * Records authorization attempts, locks and unlocks, and counts the failed attempts made since a
 * given time.
 */
using System;
using Interfaces.Authorizer;

namespace Interfaces.DB
{
    public interface IDBAuthorizeManager
    {
        int GetFailedAttempts(DateTime lookFrom);

        IUnlock GetLastUnlocker();
        ILock GetLastLocker();

        void SaveAttempt(string binData);

        void CreateLock(int number);

        void CreateUnlock(int duration);
    }
}
