/*
 * Carries NCP session data: an optional id, a card number, a read-only payment method, a client
 * message, and an active flag.
 */
using Garvifen.Common.BusinessObjects;

namespace Interfaces.ClientService
{
    public interface INCPContext
    {
        int? NCPId { get; set; }

        string CardNumber { get; set; }

        PaymentMethod PayMethod { get; }

        string ClientMessage { get; set; }

        bool IsContextActive { get; }
    }
}
