// Start-up: the validator of the kiosk's configuration, the printers, the open cassette and the
// flags that keep the receiver out of Idle when a part is missing.
using System.IO;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Interfaces.Printers.Enum;
using Utilities;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public class StartTests : ReceiverTest
    {
        [Fact]
        public void StartsIdleWithTheConfiguredValidatorAndAnOpenCassette()
        {
            ImportCertificate(TerminalId);
            Start();

            Assert.True(Receiver.IsInitialized);
            Assert.Equal(PR_ERROR_TYPE.NONE, Receiver.ErrorType);
            Assert.Equal(PrState.Idle, Receiver.State);
            Assert.Equal(PrState.Idle, PaymentProcessing.PaymentReceiverState);
            Assert.Equal(Validators.CashCode, Receiver.Validator.ValidatorType);
            Assert.Equal(Port, Receiver.Validator.PortName);
            Assert.Equal(ValidatorState.Disabled, Receiver.BillValidatorState);
            Assert.Equal(TerminalId, Receiver.TerminalId);
            Assert.Equal(PrinterPort, Receiver.DefaultPrinter.PortName);
            Assert.Equal(PrinterState.PrinterStateOnline, Receiver.PrinterState);
            Assert.NotEqual(0, Db.LastOpenCassetteId);
            Assert.Equal((int)DeviceType.Validator, Db.KioskDevices.DeviceTypeID);
            Assert.Equal("CashCode", Db.KioskDevices.DeviceModel);
        }

        [Fact]
        public void WithoutCertificateOrDatabaseTheirFlagsStayRaised()
        {
            // Without a certificate the program puts the stand-in layer, which holds no validator
            // configuration, behind the database interfaces; this database failed to open.
            var dummy = new DummyTerminalDbLayer();
            Register<IDBPaymentContext>(dummy);
            Register<IDBSettingsConfig>(dummy);
            Register<IDBEventManager>(dummy);
            Register<IDBKioskDeviceManager>(dummy);
            Register<IDBKioskData>(dummy);
            Db.HasError = true;
            Start();
            Assert.Equal(PR_ERROR_TYPE.VALIDATOR | PR_ERROR_TYPE.DATABASE | PR_ERROR_TYPE.CERTIFICATE, Receiver.ErrorType);
            Assert.Equal(PrState.Error, Receiver.State);
            Assert.Null(Receiver.Validator);
        }

        [Fact]
        public void AValidatorPortWithNoDeviceRaisesTheValidatorFlag()
        {
            ImportCertificate(TerminalId);
            File.Delete(Port);
            Start();
            Assert.Equal(PR_ERROR_TYPE.VALIDATOR, Receiver.ErrorType);
            Assert.Equal(PrState.Error, Receiver.State);
            Assert.Contains(Db.EventLogs, o => o.EventID == (int)EventCode.ValidatorNotFound);
        }
    }
}
