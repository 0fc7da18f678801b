/*
 * Event data carrying one integer nominal, fixed when the event is created.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class NominalEventArgs : EventArgs
    {
        public NominalEventArgs(int nominal)
        {
            Nominal = nominal;
        }
        
        public int Nominal { get; private set; }
    }
}
