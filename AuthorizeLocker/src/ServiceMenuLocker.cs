/*
 * A lock of the service-menu login, rebuilt from the EVENT_LOG row that recorded it: when it
 * began and how many failed logins led to it. The database keeps a lock in force for 120
 * minutes.
 */
using System;
using Interfaces.Authorizer;

namespace AuthorizeLocker
{
    public class ServiceMenuLocker : ILock
    {
        public const int LockMinutes = 120;

        public ServiceMenuLocker(DateTime time, int number)
        {
            TimeOccurred = time;
            LockNumber = number;
        }

        public DateTime TimeOccurred { get; private set; }
        public int LockNumber { get; private set; }

        public DateTime TimeLockedTo
        {
            get { return TimeOccurred.AddMinutes(LockMinutes); }
        }

        public bool IsActive
        {
            get { return DateTime.Now < TimeLockedTo; }
        }
    }
}
