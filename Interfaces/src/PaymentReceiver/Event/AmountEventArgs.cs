/*
 * Event data carrying a decimal money amount, fixed when the event is created.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class AmountEventArgs : EventArgs
    {
        public AmountEventArgs(decimal amount)
        {
            Amount = amount;
        }

        public decimal Amount { get; private set; }
    }
}
