// The connection manager as the program makes it, on this machine's LAN adapter, checking the
// stand-in terminal server.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using Interfaces.Network;
using Interfaces.Network.Enums;
using Network;
using Xunit;

namespace Tests.Network
{
    public class ConnectionManagerTests : NetworkTest
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly ConnectionManager manager;
        private readonly AutoResetEvent established = new AutoResetEvent(false);
        private readonly AutoResetEvent broken = new AutoResetEvent(false);
        private readonly AutoResetEvent paymentsOn = new AutoResetEvent(false);
        private readonly AutoResetEvent paymentsOff = new AutoResetEvent(false);

        public ConnectionManagerTests()
        {
            ImportCertificate(7);
            NetworkSettings.ConnectionCheckFrequency = 1;
            NetworkSettings.ConnectionTimeout = TimeSpan.Zero;
            manager = new ConnectionManager();
            manager.ConnectionEstablished += (o, e) => established.Set();
            manager.ConnectionBroken += (o, e) => broken.Set();
            manager.EnableReceivePayments += (o, e) => paymentsOn.Set();
            manager.DisableReceivePayments += (o, e) => paymentsOff.Set();
        }

        public override void Dispose()
        {
            manager.Uninitialize();
            base.Dispose();
        }

        private void InitializeAndStart()
        {
            manager.Initialize();
            Assert.True(manager.IsInitialized);
            Assert.True(broken.WaitOne(0));
            manager.Start();
            Assert.True(established.WaitOne(Wait));
            Assert.True(paymentsOn.WaitOne(Wait));
            // The check records its result after raising the events.
            Assert.True(SpinWait.SpinUntil(() => manager.IsConnected, Wait));
        }

        [Fact]
        public void StartsOnTheLanLinkAndSavesItsPriority()
        {
            InitializeAndStart();

            Assert.True(manager.ReceivePaymentsEnabled);
            Assert.Equal(InterfaceType.Lan, manager.CurrentInterface.Type);
            Assert.True(manager.Interfaces.Single(o => o.IsConnected).Priority > 0);
            Assert.Contains(NetworkSettings.InterfaceSettings, o => o.Name == manager.CurrentInterface.Name && o.Priority > 0);
        }

        [Fact]
        public void PingCheckBreaksOnAnOutageStopsPaymentsAndReconnects()
        {
            NetworkSettings.NeedPing = true;
            InitializeAndStart();
            Assert.Contains("Ping", Server.Calls);

            int port = Server.Port;
            Server.Stop();
            Assert.True(broken.WaitOne(Wait));
            Assert.True(paymentsOff.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => !manager.IsConnected, Wait));
            Assert.False(manager.ReceivePaymentsEnabled);
            Assert.NotNull(manager.ConnectionLostTime);

            Server.Start(port);
            Assert.True(established.WaitOne(Wait));
            Assert.True(paymentsOn.WaitOne(Wait));
            Assert.Null(manager.ConnectionLostTime);
        }

        [Fact]
        public void ChecksTheServerOnRequest()
        {
            Assert.True(manager.CheckConnectionExists());

            Server.Stop();
            Assert.False(manager.CheckConnectionExists());
        }

        [Fact]
        public void HandsOutPooledClientsOnceAndOthersPerCallCountingTheirUse()
        {
            NetworkSettings.EnablePaymentsClientPooling = true;
            IPaymentsService payments = manager.PaymentsService;
            Assert.Same(payments, manager.PaymentsService);
            payments.Ping();
            payments.Dispose();
            payments.Dispose();
            Assert.Equal(0, manager.ActiveClientsCount);
            Assert.Equal(CommunicationState.Opened, ((IMultiAddressClientBase)payments).ChanelState);

            IUpdatesService updates = manager.UpdatesService;
            IUpdatesService other = manager.UpdatesService;
            Assert.NotSame(updates, other);
            Assert.Equal(DateTimeKind.Utc, updates.SynchronizeTime().Kind);
            updates.Dispose();
            Assert.Equal(1, manager.ActiveClientsCount);
            Assert.Equal(CommunicationState.Closed, ((IMultiAddressClientBase)updates).ChanelState);
            other.Dispose();

            using (ITerminalService terminal = manager.GetTerminalService("technician", "secret"))
            {
                try
                {
                    terminal.GenerateNewCertificate(9, "01");
                }
                catch (FaultException<TerminalServiceException>)
                {
                    // The stand-in builds no certificates under Mono.
                }
            }
            Assert.Equal(9, Server.Received<global::Garvifen.Common.BusinessObjects.Certificates.CertificateGenerationArgs>("GenerateCertificate").Single().KioskID);
            Assert.Equal(new[] { "Ping", "SynchronizeTime", "GenerateCertificate" }, Server.Calls);
        }
    }
}
