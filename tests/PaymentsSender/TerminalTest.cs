// What the senders and the payment modules start from, joined as DependencyConfigurator joins them:
// the real database layer behind the database interfaces, a terminal certificate, the kiosk's
// settings pointed at the stand-in terminal server the test starts, and the connection manager the
// program makes (started only by tests that need it connected). Everything is put back afterwards.
using System;
using System.Threading;
using Interfaces.Modules;
using Interfaces.DB;
using Network;
using SettingsConfig;
using Tests.ClientServices;
using Tests.Network;
using TerminalServer;
using Utilities;
using Xunit;

namespace Tests.PaymentsSender
{
    public abstract class TerminalTest : KioskTest, IDisposable
    {
        protected const int TerminalId = 7;
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly Terminal terminal;
        internal readonly ConnectionManager Connection;

        protected TerminalTest() : this(true)
        {
        }

        protected TerminalTest(bool withCertificate)
        {
            if (withCertificate)
                ImportCertificate(TerminalId);
            terminal = new Terminal();
            Register(DependencyManager.Resolve<SettingsManager>().Settings);
            Register<IDBPaymentManager>(Db);
            Register<IDBCassetteManager>(Db);
            Register<IDBPaymentContext>(Db);
            Register<IDBEventManager>(Db);
            Register<IDBKioskEventManager>(Db);
            Register<IDBSettingsConfig>(Db);
            Register<IDBRequestCacheManager>(Db);
            Connection = new ConnectionManager();
            Register<IConnectionManager>(Connection);
        }

        protected Server Server
        {
            get { return terminal.Stand; }
        }

        protected Settings Settings
        {
            get { return DependencyManager.Resolve<Settings>(); }
        }

        /// <summary>
        /// Starts the connection manager as the program does and waits until it has reached the server.
        /// </summary>
        protected void Connect()
        {
            Settings.NetworkSettings.ConnectionCheckFrequency = 1;
            Connection.Initialize();
            Connection.Start();
            Assert.True(SpinWait.SpinUntil(() => Connection.IsConnected, Wait));
        }

        /// <summary>
        /// Waits until the stand-in server has had the given number of calls of an operation.
        /// </summary>
        protected void WaitForCalls(string operation, int count = 1)
        {
            Assert.True(SpinWait.SpinUntil(() => Server.Received<object>(operation).Count >= count, Wait), operation);
        }

        public new virtual void Dispose()
        {
            if (Connection.IsInitialized)
                Connection.Uninitialize();
            terminal.Dispose();
            base.Dispose();
        }

        private sealed class Terminal : NetworkTest
        {
            public Server Stand
            {
                get { return Server; }
            }
        }
    }
}
