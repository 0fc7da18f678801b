/*
 * An unlock of the service-menu login, rebuilt from the EVENT_LOG row that recorded it: when it
 * began and for how many minutes the login stays open.
 */
using System;
using Interfaces.Authorizer;

namespace AuthorizeLocker
{
    public class ServiceMenuUnlocker : IUnlock
    {
        public ServiceMenuUnlocker(DateTime time, int durationInMinutes)
        {
            TimeOccurred = time;
            DurationInMinutes = durationInMinutes;
        }

        public DateTime TimeOccurred { get; private set; }
        public int DurationInMinutes { get; private set; }

        public DateTime TimeUnlockedTo
        {
            get { return TimeOccurred.AddMinutes(DurationInMinutes); }
        }

        public bool IsActive
        {
            get { return DateTime.Now < TimeUnlockedTo; }
        }
    }
}
