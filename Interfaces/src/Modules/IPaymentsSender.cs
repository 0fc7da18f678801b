/*
 * Sender that signals disabling and enabling payment receipt and reports whether receipt is
 * enabled.
 */
using System;

namespace Interfaces.Modules
{
    public interface IPaymentsSender : IInitializable 
    {
        event EventHandler DisableReceivePayments, EnableReceivePayments;

        bool ReceivePaymentsEnabled { get; }
    }
}
