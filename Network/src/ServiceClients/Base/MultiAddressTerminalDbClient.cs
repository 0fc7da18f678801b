/*
 * Fills the base client's address list and reserve for one service type from a shared address
 * manager, and reports the outcome of each connection attempt back to that manager.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Interfaces.DB;
using Interfaces.Network.Event;
using Garvifen.Common.BusinessObjects;
using Utilities;

namespace Network.ServiceClients.Base
{
    public abstract class MultiAddressTerminalDbClient<T> : MultiAddressClientBase<T> where T : class
    {
        /// <summary>
        /// Static, so one manager is resolved lazily on first use and then shared by every client
        /// with the same T.
        /// </summary>
        private static IDBServerAddressManager serverAddressProvider;

        protected IDBServerAddressManager ServerAddressProvider
        {
            get { return serverAddressProvider ?? (serverAddressProvider = DependencyManager.Resolve<IDBServerAddressManager>()); }
        }

        /// <summary>
        /// The base constructor has already set the timeouts. Both handlers send the Address back
        /// to the manager. For listed addresses, Open sets Reachable first; a failed reserve
        /// arrives as a newly created Address.
        /// </summary>
        protected MultiAddressTerminalDbClient(ServiceTypes type, Uri reserve, X509Certificate2 certificate) : base(certificate)
        {
            Reserve = reserve;
            Addresses = ServerAddressProvider.GetAddressesList(type);

            OnOpened += (o, e) => ServerAddressProvider.UpdateServerAddressState(e.Address);
            OnOpenFailed += (o, e) => ServerAddressProvider.UpdateServerAddressState(e.Address);
        }

        protected MultiAddressTerminalDbClient(ServiceTypes type, Uri reserve, string login, string password) : base(login, password)
        {
            Reserve = reserve;
            Addresses = ServerAddressProvider.GetAddressesList(type);

            OnOpened += (o, e) => ServerAddressProvider.UpdateServerAddressState(e.Address);
            OnOpenFailed += (o, e) => ServerAddressProvider.UpdateServerAddressState(e.Address);
        }
    }
}
