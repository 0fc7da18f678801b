/*
 * Holds an id, a card number, a payment method and a client message; it counts as active whenever
 * the method is not Undefined, and Clear returns it to that inactive state.
 */
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;

namespace ClientServices
{
    class NCPContext : INCPContext
    {
        public int? NCPId { get; set; }

        public string CardNumber { get; set; }

        public PaymentMethod PayMethod { get; set; }

        public string ClientMessage { get; set; }

        public bool IsContextActive => this.PayMethod != PaymentMethod.Undefined;

        public void Clear()
        {
            this.NCPId = null;
            this.CardNumber = null;
            this.PayMethod = PaymentMethod.Undefined;
            this.ClientMessage = null;
        }
    }
}
