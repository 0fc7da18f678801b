/*
 * Event data for network changes. One class carries an Address fixed at construction; the other
 * carries a settable INetworkInterface that stays null until assigned.
 */
using System;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Network.Event
{
    public class NetworkAddressEventArgs : EventArgs
    {
        public NetworkAddressEventArgs(Address address)
        {
            Address = address;
        }

        public Address Address { get; private set; }
    }

    public class NetworkInterfaceEventArgs : EventArgs
    {
        public INetworkInterface Interface { get; set; }
    }
}
