// Encashment as the service menu and the server's command start it: the cassette closed on the
// stand-in terminal server and in the database, and its receipt printed by CheckPrint onto an
// ESC/POS printer whose port is a file, or rendered as HTML for e-mail. The payments receiver and
// the bill validator are mocks (the real ones drive devices).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BarCodeDesigner;
using Garvifen.Common.BusinessObjects;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Moq;
using PaymentModules;
using PaymentModules.Encashment.Facotory;
using PrintersManager;
using Tests.PaymentsSender;
using Xunit;
using Epson = Printers.Printers.Epson.Epson;

namespace Tests.PaymentModules
{
    public class EncashmentTests : TerminalTest
    {
        private const string Title = "ИНКАССАЦИЯ";
        private readonly string port = Path.GetTempFileName();
        private readonly Epson printer;
        private readonly Mock<IPaymentsReceiver> receiver = new Mock<IPaymentsReceiver>();
        private readonly Mock<ICashValidator> validator = new Mock<ICashValidator>();
        private readonly EncashmentManager encashment = new EncashmentManager();
        private readonly long cassetteId;

        public EncashmentTests()
        {
            printer = new Epson(port);
            printer.Open();
            receiver.Setup(o => o.State).Returns(PrState.ReadyToWork);
            receiver.Setup(o => o.PrinterState).Returns(PrinterState.PrinterStateOnline);
            receiver.Setup(o => o.Printers).Returns(new List<IPrinter> { printer });
            validator.Setup(o => o.CurrentState).Returns(ValidatorState.CassetteRemoved);
            Register(receiver.Object);
            Register(validator.Object);
            Register<IBarCodeDesigner>(() => new NorviliaFlatBarCodeDesigner());
            Register<IEncashmentCheckFactory>(() => new EncashmentCheckFactory());
            Register<ICheckPrint>(() => new CheckPrint());
            Register<IXmlCheckPrint>(() => new XmlCheckPrint());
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
        }

        public override void Dispose()
        {
            printer.Close();
            File.Delete(port);
            base.Dispose();
        }

        private string Printed
        {
            get { return Encoding.GetEncoding(866).GetString(File.ReadAllBytes(port)); }
        }

        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void LocalEncashmentClosesTheCassetteOnTheServerAndHereAndPrintsItsReceipt()
        {
            Assert.True(encashment.PerformEncash(4, "Collector", "col", false));

            var closed = Server.Received<Cassette>("CloseCassette").Single();
            Assert.Equal(cassetteId, closed.CassetteID);
            Assert.Equal(4, closed.RemovedBy);
            Assert.Equal(0, Db.LastOpenCassetteId);
            Assert.NotNull(Db.GetCassetteRemovedTime(cassetteId));
            var receipt = Printed;
            Assert.Equal(1, Count(receipt, Title));
            Assert.Contains("Инкассатор: Collector (col)", receipt);
            Assert.Contains("Кассета: " + cassetteId, receipt);
            receiver.Verify(o => o.SetErrorType(PR_ERROR_TYPE.EncashmentFailed, false));
        }

        [Fact]
        public void SeveralReceiptCopiesArePrintedWhenSet()
        {
            Settings.PrintersSettings.PrintMultipleEncashmentChecks = true;
            Settings.PrintersSettings.EncashCheckCount = 2;

            Assert.True(encashment.PerformEncash(4, "Collector", "col", false));
            Assert.Equal(2, Count(Printed, Title));
        }

        [Fact]
        public void EncashmentIsRefusedWhileBusyWithTheCassetteInOrWithoutTheServer()
        {
            receiver.Setup(o => o.State).Returns(PrState.Receiving);
            Assert.False(encashment.PerformEncash(4, "Collector", "col", false));

            receiver.Setup(o => o.State).Returns(PrState.EncashmentFailed);
            validator.Setup(o => o.CurrentState).Returns(ValidatorState.Idling);
            Assert.False(encashment.PerformEncash(4, "Collector", "col", false));

            Server.Stop();
            Assert.False(encashment.PerformEncash(4, "Collector", "col", true));
            Assert.Equal(cassetteId, Db.LastOpenCassetteId);
            Assert.Empty(Printed);
            receiver.Verify(o => o.SetErrorType(It.IsAny<PR_ERROR_TYPE>(), It.IsAny<bool>()), Times.Never());
        }

        [Fact]
        public void RemoteEncashmentClosesTheCassetteWithoutCheckOrReceipt()
        {
            validator.Setup(o => o.CurrentState).Returns(ValidatorState.Idling);

            Assert.True(encashment.PerformRemoteEncash(4));
            Assert.Equal(cassetteId, Server.Received<Cassette>("CloseCassette").Single().CassetteID);
            Assert.Equal(0, Db.LastOpenCassetteId);
            Assert.Empty(Printed);
        }

        [Fact]
        public void ReceiptOfTheLastCassetteIsPrintedAgain()
        {
            Assert.True(encashment.PerformEncash(4, "Collector", "col", false, false));
            Assert.Empty(Printed);

            Assert.True(encashment.PrintEncashCheck(4, "Collector", "col"));
            Assert.Contains("Кассета: " + cassetteId, Printed);
        }

        [Fact]
        public void ReceiptGoesToEMailAsHtml()
        {
            Assert.True(encashment.PerformEncash(4, "Collector", "col", false, false));

            var html = encashment.GetEncashCheckForEmail(cassetteId, 4, "Collector", "col");
            Assert.Contains("<p>" + Title, html);
            Assert.Contains("<p>Инкассатор:&nbsp;Collector&nbsp;(col)", html);
            Assert.Contains("<br/>", html);
            Assert.Contains("data=0305030" + "1ABC7" + "20000\"/>", html);
            Assert.Empty(Printed);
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
