/*
 * Keeps server addresses per service type, refreshed as a whole list and updated one address state
 * at a time.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBServerAddressManager
    {
        long AddressesCount { get; }

        Address[] GetAddressesList(ServiceTypes type);

        void UpdateServerAddressState(Address address);

        void RefreshAddressesList(IList<Address> addresses);
    }
}
