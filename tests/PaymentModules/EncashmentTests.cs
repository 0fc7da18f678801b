// Encashment as the service menu and the server's command start it, on the state of the payments
// receiver joined as the program joins it (the stand-in bill validator on a file port, connected to
// the stand-in terminal server): the cassette closed on the server and in the database, and its
// receipt printed by CheckPrint onto the receiver's ESC/POS printer, whose port is a file, or
// rendered as HTML for e-mail.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BarCodeDesigner;
using Garvifen.Common.BusinessObjects;
using Interfaces.Modules;
using Interfaces.CashValidator;
using Interfaces.ClientService;
using Interfaces.Event;
using Interfaces.PaymentReceiver;
using Interfaces.Printers.Enum;
using Moq;
using PaymentModules;
using PaymentModules.Encashment.Facotory;
using PrintersManager;
using Tests.PaymentsReceiver;
using Xunit;

namespace Tests.PaymentModules
{
    public class EncashmentTests : ReceiverTest
    {
        private const string Title = "ИНКАССАЦИЯ";
        private readonly EncashmentManager encashment = new EncashmentManager();
        private readonly long cassetteId;

        public EncashmentTests()
        {
            ImportCertificate(TerminalId);
            Register<IConnectionManager>(Connection);
            Connect();
            Register<IPaymentsReceiver>(Receiver);
            Register<ICashValidator>(() => Receiver.Validator);
            Register<IBarCodeDesigner>(() => new NorviliaFlatBarCodeDesigner());
            Register<IEncashmentCheckFactory>(() => new EncashmentCheckFactory());
            Db.UpdateKioskProperties(new Dictionary<string, string>
            {
                { "DBAlias", "ABC" }, { "KioskID", "7" }, { "кUniversalCheckHeaderPath", "Header" }, { "кUniversalCheckFooterPath", "Footer" }, { "кTerminalAddress", "Street 1" }
            });
            cassetteId = Db.OpenCassette(1000, TerminalId);
            foreach (var note in new[] { 100, 50, 50 })
            {
                var payId = DispatcherCommon.GetUniqueId(TerminalId, true);
                var transaction = Db.OpenPayment(Mock.Of<IClientService>(s => s.PayId == payId && s.ServiceId == 10 && s.TotalCashSum == note && s.TotalPaySum == note
                    && s.PaymentMethod == PaymentMethod.Cash && s.Variables == new List<Variable>()));
                Db.AddPaymentBill(transaction, payId, null, note, note, note, 0);
                transaction.Commit();
                Db.ClosePayment(payId);
            }
            Start();
            WaitFor(() => Receiver.State == PrState.Idle);
        }

        private string Printed
        {
            get { return Encoding.GetEncoding(1251).GetString(File.ReadAllBytes(PrinterPort)); }
        }

        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void LocalEncashmentOfTheIdleReceiverClosesTheCassetteOnTheServerAndHereAndPrintsItsReceipt()
        {
            // The cassette is back in the validator: the kiosk allows encashment without it.
            Assert.True(encashment.PerformEncash(4, "Collector", "col", true));

            var closed = Server.Received<Cassette>("CloseCassette").Single();
            Assert.Equal(cassetteId, closed.CassetteID);
            Assert.Equal(4, closed.RemovedBy);
            Assert.Equal(0, Db.LastOpenCassetteId);
            Assert.NotNull(Db.GetCassetteRemovedTime(cassetteId));
            var receipt = Printed;
            Assert.Equal(1, Count(receipt, Title));
            Assert.Contains("Инкассатор: Collector (col)", receipt);
            Assert.Contains("Кассета: " + cassetteId, receipt);
            Assert.Equal(PrState.Idle, Receiver.State);
        }

        [Fact]
        public void SeveralReceiptCopiesArePrintedWhenSet()
        {
            Settings.PrintersSettings.PrintMultipleEncashmentChecks = true;
            Settings.PrintersSettings.EncashCheckCount = 2;

            Assert.True(encashment.PerformEncash(4, "Collector", "col", true));
            Assert.Equal(2, Count(Printed, Title));
        }

        [Fact]
        public void EncashmentIsRefusedWhileReceivingWithTheCassetteInOrWithoutTheServer()
        {
            Choose(101, 10, 1000);
            Receiver.BeginReceive();
            Assert.False(encashment.PerformEncash(4, "Collector", "col", true));
            Receiver.CompleteReceive();

            Assert.False(encashment.PerformEncash(4, "Collector", "col", false));

            Server.Stop();
            Assert.False(encashment.PerformEncash(4, "Collector", "col", true));
            Assert.Equal(cassetteId, Db.LastOpenCassetteId);
            Assert.DoesNotContain(Title, Printed);
        }

        [Fact]
        public void RemoteEncashmentOfTheIdleKioskClosesTheCassetteWithoutCheckOrReceipt()
        {
            Assert.True(encashment.PerformRemoteEncash(4));
            Assert.Equal(cassetteId, Server.Received<Cassette>("CloseCassette").Single().CassetteID);
            Assert.Equal(0, Db.LastOpenCassetteId);
            Assert.DoesNotContain(Title, Printed);
        }

        [Fact]
        public void ReceiptOfTheLastCassetteIsPrintedAgain()
        {
            Assert.True(encashment.PerformEncash(4, "Collector", "col", true, false));
            Assert.DoesNotContain(Title, Printed);

            Assert.True(encashment.PrintEncashCheck(4, "Collector", "col"));
            Assert.Contains("Кассета: " + cassetteId, Printed);

            // A printer that was taken off while still shown online fails the receipt: that is
            // recorded as a printer error.
            Receiver.Printers.ForEach(p => { p.Close(); p.RefreshPrinterState(PrinterState.PrinterStateOnline); });
            Assert.True(encashment.PrintEncashCheck(4, "Collector", "col"));
            Assert.Contains(Db.EventLogs, e => e.EventID == (int)EventCode.PrinterSoftwareError);
            Assert.True(Receiver.ErrorType.HasFlag(PR_ERROR_TYPE.PrinterError));
        }

        [Fact]
        public void ReceiptGoesToEMailAsHtml()
        {
            Assert.True(encashment.PerformEncash(4, "Collector", "col", true, false));

            var html = encashment.GetEncashCheckForEmail(cassetteId, 4, "Collector", "col");
            Assert.Contains("<p>" + Title, html);
            Assert.Contains("<p>Инкассатор:&nbsp;Collector&nbsp;(col)", html);
            Assert.Contains("<br/>", html);
            Assert.Contains("data=0305030" + "1ABC7" + "20000\"/>", html);
            Assert.DoesNotContain(Title, Printed);
        }

        [Fact]
        public void ReceiptHoldsTheBillTableTotalsTerminalAndBarcode()
        {
            Db.CloseCassette(4, DateTime.UtcNow);
            var check = new EncashmentCheckFactory().Create(new StringDictionary { { "cassette_id", cassetteId.ToString() }, { "user_name", "Collector" }, { "user_login", "col" } });
            var text = new XmlCheckPrint();
            text.PrintCheck(null, check.Template, check.Parameters, false);

            Assert.Contains(string.Format("{0,12}{1,12}{2,12}", 50, 2, 100), text.Text);
            Assert.Contains(string.Format("{0,12}{1,12}{2,12}", 100, 1, 100), text.Text);
            Assert.Contains(string.Format("{0,24}{1,12}", 3, 200.0m), text.Text);
            Assert.Contains("Терминал: " + TerminalId, text.Text);
            Assert.Contains("<barcode>0305030" + "1ABC7" + "20000</barcode>", text.Text);
            Assert.Contains("Header", text.Text);
            Assert.Contains("Street 1", text.Text);
            Assert.Contains("Footer", text.Text);
            Assert.DoesNotContain("%", text.Text);
        }
    }
}
