/*
 * State of the payment receiver shared with the modules that must not disturb a payment: the
 * receiver writes its state here after each change, and the others wait while IsBusy is true.
 */
using Garvifen.Common.BusinessObjects;

namespace Utilities
{
    public static class PaymentProcessing
    {
        public static PrState PaymentReceiverState { get; set; }

        /// <summary>
        /// A payment is under way from the first accepted bill until the payment is closed.
        /// </summary>
        public static bool IsBusy
        {
            get
            {
                var state = PaymentReceiverState;
                return state == PrState.Receiving || state == PrState.Validating || state == PrState.Closing;
            }
        }
    }
}
