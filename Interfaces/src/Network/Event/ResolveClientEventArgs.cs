/*
 * Extends the address event with a settable WCF ClientBase<T>, which stays null until a handler
 * assigns one.
 */
using System.ServiceModel;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Network.Event
{
    public class ResolveClientEventArgs<T> : NetworkAddressEventArgs
        where T : class
    {
        public ResolveClientEventArgs(Address address)
            :base(address)
        {

        }

        public ClientBase<T> Client { get; set; }
    }
}
