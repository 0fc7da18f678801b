// The payments receiver joined as DependencyConfigurator joins it: the real database layer behind
// the database interfaces, the client services, statistics, the settings of the senders' terminal
// (files put aside, the stand-in terminal server; no certificate unless the test imports one), the
// legacy printer factory with an Epson printer on a file port, and the stand-in bill validator on a
// file port named in the kiosk's configuration. The network, remote control and payments sender
// allow payments; a test that talks to the server registers the terminal's connection manager and
// connects. Bills reach the receiver as the device reports them: lines fed to the port.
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
using Interfaces.Printers;
using Interfaces.Statistic;
using Moq;
using PrintersManager;
using Repositories.Dictionary;
using Statistic;
using Tests.PaymentsSender;
using Utilities;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public abstract class ReceiverTest : TerminalTest
    {
        protected readonly string Port = Path.GetTempFileName();
        internal readonly Garvifen.Terminal.Modules.PaymentsReceiver Receiver = new Garvifen.Terminal.Modules.PaymentsReceiver();
        internal readonly ClientServiceManager Manager = new ClientServiceManager();
        internal readonly ClientServiceContext Context = new ClientServiceContext();
        private readonly PrState receiverState = PaymentProcessing.PaymentReceiverState;
        private readonly XmlServiceDictionary dictionary;
        protected readonly string PrinterPort = Path.GetTempFileName();

        protected ReceiverTest() : base(false)
        {
            var connection = Mock.Of<IConnectionManager>(o => o.ReceivePaymentsEnabled && o.InitializationHandle == new ManualResetEvent(true));
            Register(connection);
            Register(Mock.Of<IRemoteController>(o => o.ReceivePaymentsEnabled));
            Register(Mock.Of<IPaymentsSender>(o => o.ReceivePaymentsEnabled));
            Register<IDBManager>(Db);
            Register<IDBKioskDeviceManager>(Db);
            Register<IDBBillsManager>(Db);
            Register<IStatisticAccounter>(new StatisticsManager());
            dictionary = RegisterSession(Manager, Context);
            Settings.PrintersSettings.DefaultPrinter.Type = "Epson";
            Settings.PrintersSettings.DefaultPrinter.Port = PrinterPort;
            Register<IPrinterFactory>(new global::Printers.PrinterFactory());
            Register<ICheckPrint>(() => new CheckPrint());
            Register<IXmlCheckPrint>(() => new XmlCheckPrint());
            Db.AddToKioskConfigSettings(KioskConfigParameters.Validator, "CashCode");
            Db.AddToKioskConfigSettings(KioskConfigParameters.ComPort, Port);
        }

        /// <summary>
        /// Starts the receiver as the program does and waits for its printer search to end.
        /// </summary>
        protected void Start()
        {
            Receiver.Initialize();
            WaitFor(() => Receiver.CanSearchPrinter);
        }

        /// <summary>
        /// Makes an active service in the validator's currency (UAH is 1), with a 2.5 % cash fee,
        /// the customer's current choice, its requisites entered and validated.
        /// </summary>
        protected IClientService Choose(int id, decimal? payMin, decimal? payMax, string template = "<check>%service_name% %total_cash_sum% %pay_id%</check>")
        {
            var info = NewService(id, payMin, payMax, new[] { Fee(PaymentMethod.Cash, 0.025m) }, Param(1, "EntryPage", "Other/Enter"));
            info.Service.Currency = new Currency { CurrencyID = 1, CurrencyName = "Hryvnia", CurrencyShortName = "UAH" };
            info.Service.CheckTemplate = template;
            Db.UpdateServicesInfo(info, "hash");
            dictionary.Load();
            Context.ChangeUpService(id);
            var item = Manager.CurrentItem;
            item["account", VariableType.Requisite] = "42";
            item.IsValid = true;
            return item;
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

        public override void Dispose()
        {
            Receiver.Uninitialize();
            PaymentProcessing.PaymentReceiverState = receiverState;
            File.Delete(Port);
            File.Delete(PrinterPort);
            base.Dispose();
        }
    }
}
