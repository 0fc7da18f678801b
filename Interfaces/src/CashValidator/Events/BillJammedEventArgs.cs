/*
 * Event data for a jammed bill. Two read-only flags report whether the bill is stuck in the
 * validator, in the cassette, or both; the constructor copies them into readonly fields.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class BillJammedEventArgs : EventArgs
    {
        private readonly bool bInValidator;
        private readonly bool bInCassette;

        public BillJammedEventArgs(bool bInValidator, bool bInCassette)
        {
            this.bInValidator = bInValidator;
            this.bInCassette = bInCassette;
        }

        public bool InValidator
        {
            get
            {
                return bInValidator;
            }
        }
        public bool InCassette
        {
            get
            {
                return bInCassette;
            }
        }
    }
}
