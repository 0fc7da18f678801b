/*
 * Event data reporting that the validator is busy. It carries a millisecond count fixed at
 * construction; the count is an unsigned long, so it is never negative.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class BusyEventArgs : EventArgs
    {
        private readonly ulong ulMilliSec;

        public BusyEventArgs(ulong ulMilliSec)
        {
            this.ulMilliSec = ulMilliSec;
        }

        public ulong MilliSec
        {
            get
            {
                return ulMilliSec;
            }
        }
    }
}
