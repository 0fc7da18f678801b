// Start-up: the validator of the kiosk's configuration, the printers, the open cassette and the
// flags that keep the receiver out of Idle when a part is missing.
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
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
            Assert.NotEqual(0, Db.LastOpenCassetteId);
            Assert.Equal((int)DeviceType.Validator, Db.KioskDevices.DeviceTypeID);
            Assert.Equal("CashCode", Db.KioskDevices.DeviceModel);
        }
    }
}
