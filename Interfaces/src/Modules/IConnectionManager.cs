/*
 * Manager of the kiosk's network links and server channels. It holds the wrapped network
 * interfaces with their priorities and current settings, names the current interface and its
 * traffic, and hands out the WCF service proxies for updates, payments and events. Connection and
 * payment-acceptance changes are signalled through events, and InitializationHandle exposes a
 * WaitHandle tied to initialization.
 */
using System.ServiceModel;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using System.Collections.Generic;
using Interfaces.Network;
using System;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Threading;
using Interfaces.Network.Event;
using Garvifen.Common.BusinessObjects;
using ServiceStatus = Interfaces.Network.Enums.NetworkStatus;

namespace Interfaces.Modules
{
    public interface IConnectionManager: IInitializable
    {
        bool IsConnected { get; set; }
        DateTime? ConnectionLostTime { get; }
        IUpdatesService UpdatesService { get; }
        IPaymentsService PaymentsService { get; }
        IEventsService EventsService { get; }
        IEnumerable<INetworkInterfaceWrapper> Interfaces { get; }
        int ActiveClientsCount {get;}

        event EventHandler ConnectionEstablished;
        event EventHandler ConnectionBroken;
        event EventHandler DisableReceivePayments, EnableReceivePayments;
        bool ReceivePaymentsEnabled { get; }
        event EventHandler<NetworkInterfaceEventArgs> ActiveInterfaceChanged;
        long CurrentInterfaceTrafficUsage { get;}
        INetworkInterface CurrentInterface { get; }
        WaitHandle InitializationHandle { get; }
        NetworkInterfaceSetting[] CurrentSettings { get; }
        void Start();
        void Reorder();
        bool CheckConnectionExists(bool setActiveInterface = false);
        /// <summary>
        /// Unlike the other services, which are properties, the terminal service is obtained per
        /// call with a name and password.
        /// </summary>
        ITerminalService GetTerminalService(string name, string password);
        void UpdateDbConnectionSettings();
    }
}
