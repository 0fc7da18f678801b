/*
 * Reports the live state of one wired network adapter, found by matching its description against
 * the current adapter list. Every property looks the adapter up again through PhysicalInterface,
 * so the values follow the adapter as it changes or disappears. A missing adapter gives empty
 * strings, zero or Invalid. Connect, Disconnect and Reconnect only read the link status and change
 * nothing. The gateway fallback needs a route provider given through SetDataProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Interfaces.Network.Enums;
using Network.Data;
using Network.Interfaces;

namespace Network.NetworkInterfaces
{
    public class LanInterface : global::Interfaces.Network.INetworkInterface
    {
        /// <summary>
        /// Only the description is kept; it is the key used to find the adapter again later.
        /// </summary>
        public LanInterface(NetworkInterface netInterface)
        {
            Name = netInterface.Description;
        }

        public InterfaceType Type
        {
            get { return InterfaceType.Lan; }
        }

        public string FullName
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                return physicalInterface == null ? string.Empty : physicalInterface.Description;
            }
        }

        public string SerialNumber
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                return physicalInterface == null ? string.Empty : physicalInterface.Id;
            }
        }

        public string Description
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                // Speed is in bits per second, so a 100 Mbit link on an adapter named "Ethernet"
                // reads "Ethernet speed 100000000".
                return physicalInterface == null ? string.Empty :
                       string.Format("{0} speed {1}", physicalInterface.Name, physicalInterface.Speed);
            }
        }

        /// <summary>
        /// Renders as "Name [Active]", whereas ToString gives "Name:Active".
        /// </summary>
        public string Info
        {
            get { return string.Format("{0} [{1}]", Name, Status); }
        }

        public string Name { get; private set; }

        public bool IsRasInterface
        {
            get { return false; }
        }

        /// <summary>
        /// Enumerates all adapters on every access and returns the first one with a matching
        /// description, or null when none is left. Adapters that share a description resolve to the
        /// first one.
        /// </summary>
        public NetworkInterface PhysicalInterface
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Description == Name);
            }
        }

        public string UnicastIP
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                if (physicalInterface == null)
                    return string.Empty;

                // Takes the first IPv4 unicast address only; IPv6 addresses are skipped.
                UnicastIPAddressInformation address = physicalInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(o =>
                                                                                                                           o.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                    return address.Address.ToString();
                
                return string.Empty;
            }
        }

        public string GatewayIP
        {
            get
            {
                string address = string.Empty;

                NetworkInterface physicalInterface = PhysicalInterface;
                if (physicalInterface == null)
                    return string.Empty;

                GatewayIPAddressInformation gatewayAddress = physicalInterface.GetIPProperties().GatewayAddresses.FirstOrDefault(o =>
                                                                                                                                 o.Address.AddressFamily == AddressFamily.InterNetwork);
                if (gatewayAddress != null)
                    address = gatewayAddress.Address.ToString();

                if (string.Equals(address, IPAddress.Any.ToString()))
                {
                    WindowsRoute route = dataProvider.InitialRoutes.FirstOrDefault(o => o.Interface != null &&
                                                                                        o.Interface.ToString(CultureInfo.InvariantCulture) == UnicastIP);
                    if (route != null)
                    {
                        if (route.IsOnLinkGateway)
                            return route.Interface;
                        else
                            return route.Gateway;
                    }
                    else
                    {
                        string[] ip = UnicastIP.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        if (ip.Length == 4)
                            address = string.Format("{0}.{1}.{2}.1", ip[0], ip[1], ip[2]);
                    }
                }

                return address;
            }
        }

        public IEnumerable<string> DnsAdresses
        {
            get
            {
                // Unlike the other properties, a missing adapter yields null here rather than an
                // empty value; the result is a lazily evaluated sequence.
                IPInterfaceProperties properties = PhysicalInterface?.GetIPProperties();

                return properties == null ? null : properties.DnsAddresses.Select(r => r.ToString());
            }
        }

        public NetworkStatus Status
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                if (physicalInterface != null)
                {
                    // Only Up and Down map to a known state. Testing, Dormant, NotPresent and the
                    // other statuses give Invalid.
                    switch (physicalInterface.OperationalStatus)
                    {
                        case OperationalStatus.Up:
                            return NetworkStatus.Active;
                        case OperationalStatus.Down:
                            return NetworkStatus.Disconnected;
                    }
                }

                return NetworkStatus.Invalid;
            }
        }

        public string Balance
        {
            get { return string.Empty; }
        }

        public int SignalQuality
        {
            // A wired link always reports full signal quality.
            get { return 100; }
        }

        public string LocationData
        {
            get { return string.Empty; }
        }

        internal void SetDataProvider(IConnectionCommunicator provider)
        {
            dataProvider = provider;
        }

        public void Initialize()
        {
            
        }

        public void Uninitialize()
        {
            
        }

        /// <summary>
        /// Reports whether the link is already up; no connection is attempted.
        /// </summary>
        public bool Connect()
        {
            return Status == NetworkStatus.Active;
        }

        public bool Reconnect()
        {
            // Both calls read the live status, so this returns true only if the adapter reads Down
            // and then Up on the very next lookup.
            return Disconnect() && Connect();
        }

        /// <summary>
        /// Returns true when the link is down; nothing is torn down.
        /// </summary>
        public bool Disconnect()
        {
            return Status == NetworkStatus.Disconnected;
        }

        public bool DeviceIsPresent
        {
            get { return PhysicalInterface != null; }
        }

        public void OnDisconnected()
        {
        }

        public bool Reset()
        {
            return true;
        }

        public long CurrentTrafficUsage 
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                if (physicalInterface != null)
                {
                    // The sum of IPv4 bytes received and sent, as counted by the adapter's own
                    // statistics rather than since this object was created.
                    var stats = physicalInterface.GetIPv4Statistics();
                    return stats.BytesReceived + stats.BytesSent;
                }

                return 0;
            }
        }

        public bool ProvideRealtimeData { get; set; }

        private IConnectionCommunicator dataProvider;

        #region Overrides

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Status);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            return Equals((LanInterface)obj);
        }

        /// <summary>
        /// Two instances match when their data providers are equal and their adapter descriptions
        /// (Name) are equal.
        /// </summary>
        protected bool Equals(LanInterface other)
        {
            return Equals(dataProvider, other.dataProvider) && string.Equals(Name, other.Name);
        }

        /// <summary>
        /// A hash of 0 stands for a missing description. Otherwise the hash of the adapter
        /// description (Name) is used.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
                return 0;
                     
            return Name.GetHashCode();
        }

        #endregion
    }
}
