// The payments receiver joined as DependencyConfigurator joins it: the real database layer behind
// the database interfaces, the client services, statistics and the stand-in bill validator on a
// file port named in the kiosk's configuration. The network, remote control and payments sender
// allow payments. Bills reach the receiver as the device reports them: lines fed to the port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Interfaces.Statistic;
using Moq;
using Repositories.Dictionary;
using SettingsConfig;
using Statistic;
using Tests.ClientServices;
using Utilities;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public abstract class ReceiverTest : KioskTest, IDisposable
    {
        protected const int TerminalId = 7;
        protected readonly string Port = Path.GetTempFileName();
        internal readonly Garvifen.Terminal.Modules.PaymentsReceiver Receiver = new Garvifen.Terminal.Modules.PaymentsReceiver();
        internal readonly ClientServiceManager Manager = new ClientServiceManager();
        internal readonly ClientServiceContext Context = new ClientServiceContext();
        private readonly PrState receiverState = PaymentProcessing.PaymentReceiverState;

        protected ReceiverTest()
        {
            var connection = Mock.Of<IConnectionManager>(o => o.ReceivePaymentsEnabled && o.InitializationHandle == new ManualResetEvent(true));
            Register(connection);
            Register(Mock.Of<IRemoteController>(o => o.ReceivePaymentsEnabled));
            Register(Mock.Of<IPaymentsSender>(o => o.ReceivePaymentsEnabled));
            Register<IDBManager>(Db);
            Register<IDBPaymentContext>(Db);
            Register<IDBEventManager>(Db);
            Register<IDBSettingsConfig>(Db);
            Register<IDBKioskDeviceManager>(Db);
            Register<IDBBillsManager>(Db);
            Register<IStatisticAccounter>(new StatisticsManager());
            Register<IClientServiceManager>(Manager);
            Register<IClientServiceContext>(Context);
            Register<IClientService>(() => Manager.CurrentItem);
            Register<IServiceDictionary>(new XmlServiceDictionary());
            Settings.ValidatorSettings.SelectedValidator = "CashCode";
            Settings.PrintersSettings.WorkWithoutPrinter = true;
            Db.AddToKioskConfigSettings(KioskConfigParameters.Validator, "CashCode");
            Db.AddToKioskConfigSettings(KioskConfigParameters.ComPort, Port);
        }

        protected static Settings Settings => DependencyManager.Resolve<Settings>();

        /// <summary>
        /// Starts the receiver as the program does and waits for its printer search to end.
        /// </summary>
        protected void Start()
        {
            Receiver.Initialize();
            WaitFor(() => Receiver.CanSearchPrinter);
        }

        /// <summary>
        /// What the device does next, one line each (see the stand-in validator).
        /// </summary>
        protected void Feed(params string[] lines)
        {
            File.AppendAllLines(Port, lines);
        }

        protected static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public new void Dispose()
        {
            Receiver.Uninitialize();
            PaymentProcessing.PaymentReceiverState = receiverState;
            File.Delete(Port);
            base.Dispose();
        }
    }
}
