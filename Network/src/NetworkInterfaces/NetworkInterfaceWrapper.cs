/*
 * Pairs a network interface with a priority and a connection flag, so interfaces can be sorted and
 * switched by rank. Connect, Disconnect and traffic usage pass straight through to the wrapped
 * interface.
 */
using System;
using Interfaces.Network;

namespace Network.NetworkInterfaces
{
    internal sealed class NetworkInterfaceWrapper : INetworkInterfaceWrapper, IComparable<INetworkInterfaceWrapper>
    {
        public NetworkInterfaceWrapper(INetworkInterface netInterface)
        {
            Interface = netInterface;
        }

        public INetworkInterface Interface { get; private set; }
        public int Priority { get; set; }
        public bool IsConnected { get; set; }

        public bool Disconnect()
        {
            // The flag is cleared before the call, so it reads false even when the interface fails
            // to disconnect.
            IsConnected = false;
            return Interface.Disconnect();
        }

        /// <summary>
        /// IsConnected is not set here, so the caller must set it after a successful connect.
        /// </summary>
        public bool Connect()
        {
            return Interface.Connect();
        }

        /// <summary>
        /// Sorts in ascending order, so priorities 5 and 1 sort as 1 then 5; a null other throws.
        /// </summary>
        public int CompareTo(INetworkInterfaceWrapper other)
        {
            return Priority.CompareTo(other.Priority);
        }

        public long TrafficUsage
        {
            get
            {
                return Interface.CurrentTrafficUsage;
            }
        }


        public override string ToString()
        {
            return string.Format("{0}, Priority: {1}, Connected: {2}", Interface, Priority, IsConnected);
        }
    }
}
