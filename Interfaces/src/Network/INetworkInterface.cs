/*
 * One network link, either LAN or modem, with its addresses, status, traffic and modem readings,
 * and the calls to initialize, connect, reconnect and disconnect it.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;
using Interfaces.Network.Enums;
using System.Collections.Generic;

namespace Interfaces.Network
{
    public interface INetworkInterface
    {
        #region Properties
        bool IsRasInterface { get;}
        /// <summary>
        /// Exposes the underlying .NET NetworkInterface object next to the derived string values.
        /// </summary>
        NetworkInterface PhysicalInterface { get; }
        string UnicastIP { get; }
        IEnumerable<string> DnsAdresses { get; }
        string GatewayIP { get; }
        NetworkStatus Status { get; }
        InterfaceType Type { get; }
        string FullName { get; }
        string SerialNumber { get; }
        string Description { get; }
        string Info { get; }
        string Name { get;}
        string Balance { get; }
        int SignalQuality { get; }
        string LocationData { get; }
        long CurrentTrafficUsage { get; }
        /// <summary>
        /// The only settable member among the properties.
        /// </summary>
        bool ProvideRealtimeData { get; set; }
        #endregion

        #region Methods
        void Initialize();
        void Uninitialize();
        /// <summary>
        /// Connect, Reconnect and Disconnect return bool, while OnDisconnected returns nothing.
        /// </summary>
        bool Connect();
        bool Reconnect();
        bool Disconnect();
        bool DeviceIsPresent { get; }
        void OnDisconnected();
        #endregion
    }
}
