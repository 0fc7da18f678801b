// What every network test starts from: the stand-in terminal server on a free port of 127.0.0.1,
// the kiosk's settings (files put aside and brought back) with every server address pointed at
// it, and an address table the test fills. Afterwards the server stops, the registrations and
// the clients' cached address manager are reset, and a terminal certificate a test put into the
// store is removed. The store is the machine's: a test that puts a certificate there holds the
// database tests' machine lock until it is gone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using Interfaces.DB;
using Moq;
using Network;
using Network.ServiceClients.Base;
using SettingsConfig;
using SettingsConfig.Sections;
using Tests.Database;
using Tests.SettingsConfig;
using TerminalServer;
using Utilities;
using Xunit;

namespace Tests.Network
{
    [Collection("Kiosk settings files")]
    public abstract class NetworkTest : IDisposable
    {
        private readonly SettingsManagerTests settingsFiles = new SettingsManagerTests();
        private readonly SettingsManager settingsManager = SettingsManagerTests.Start();
        private X509Certificate2 certificate;
        private FileStream machineLock;
        protected readonly Server Server = new Server(null, null);
        /// <summary>
        /// The kiosk's address table, the same for every service type.
        /// </summary>
        protected readonly List<Address> Addresses = new List<Address>();
        /// <summary>
        /// Address states the clients wrote back, in order.
        /// </summary>
        protected readonly List<Address> AddressStates = new List<Address>();

        protected NetworkTest()
        {
            // The kiosk's own saves would otherwise come back as outside edits and reload the file.
            settingsManager.Dispose();
            Server.Start(0);
            NetworkSettings.TerminalServiceURL = Server.BaseAddress + "TerminalService";
            NetworkSettings.UpdatesServiceURL = Server.BaseAddress + "UpdatesService";
            NetworkSettings.PaymentsServiceURL = Server.BaseAddress + "PaymentsService";
            NetworkSettings.EventsServiceURL = Server.BaseAddress + "EventsService";
            var addressManager = new Mock<IDBServerAddressManager>();
            addressManager.Setup(o => o.GetAddressesList(It.IsAny<ServiceTypes>())).Returns(() => Addresses.ToArray());
            addressManager.Setup(o => o.UpdateServerAddressState(It.IsAny<Address>())).Callback<Address>(AddressStates.Add);
            DependencyManager.RegisterDependency(addressManager.Object);
            DependencyManager.RegisterDependency(Mock.Of<IDBTrafficManager>());
            DependencyManager.RegisterDependency(settingsManager);
            ResetCaches();
        }

        protected NetworkSettings NetworkSettings
        {
            get { return settingsManager.Settings.NetworkSettings; }
        }

        /// <summary>
        /// An address of 127.0.0.1 where nothing listens.
        /// </summary>
        protected static string ClosedAddress(string service)
        {
            return string.Format("http://127.0.0.1:{0}/{1}", Server.FreePort(), service);
        }

        /// <summary>
        /// Puts a terminal certificate into the store as the database tests do.
        /// </summary>
        protected void ImportCertificate(int terminalId)
        {
            machineLock = DatabaseTest.LockMachine();
            certificate = DatabaseTest.ImportNewCertificate(terminalId);
        }

        /// <summary>
        /// The connection manager and the clients keep the settings manager and the address manager
        /// they first resolved in static fields.
        /// </summary>
        private static void ResetCaches()
        {
            typeof(ConnectionManager).GetField("settingsManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (Type contract in new[] { typeof(IUpdatesService), typeof(IPaymentsService), typeof(IEventsService), typeof(ITerminalService) })
                typeof(MultiAddressTerminalDbClient<>).MakeGenericType(contract).GetField("serverAddressProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            Server.Stop();
            ResetCaches();
            DependencyManager.RegisterDependency(default(IDBServerAddressManager));
            DependencyManager.RegisterDependency(default(IDBTrafficManager));
            DependencyManager.RegisterDependency(default(SettingsManager));
            settingsFiles.Dispose();
            if (certificate != null) DatabaseTest.RemoveFromStore(certificate);
            machineLock?.Dispose();
        }
    }
}
