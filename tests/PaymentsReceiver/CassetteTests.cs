// The cassette under the validator: a record opened whenever the validator reports idle with none
// open, taking it out with notes inside blocks payments, and putting it back is the same cassette.
using System;
using Garvifen.Common.BusinessObjects;
using Interfaces.Event;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public class CassetteTests : ReceiverTest
    {
        [Fact]
        public void ACassetteTakenOutWithNotesBlocksPaymentsUntilTheServerAllowsThem()
        {
            ImportCertificate(TerminalId);
            Start();
            var first = Db.LastOpenCassetteId;
            Assert.NotEqual(0L, first);
            // Encashment closes it; the next idle report opens another.
            Db.CloseCassette(1, DateTime.Now);
            var item = Choose(101, 10, 1000);
            Receiver.BeginReceive();
            var cassette = Db.LastOpenCassetteId;
            Assert.True(cassette > first);
            Feed("100");
            WaitFor(() => item.TotalCashSum == 100m && !Receiver.IsBillStackingInProgress);
            Receiver.CompleteReceive();

            Feed("removed");
            WaitFor(() => Receiver.IsCassettedRemoved);
            Assert.Equal(PR_ERROR_TYPE.VALIDATOR | PR_ERROR_TYPE.BLOCKED, Receiver.ErrorType);
            Assert.Equal(PrState.Error, Receiver.State);
            Assert.Contains(Db.EventLogs, o => o.EventID == (int)EventCode.ValidatorCassetteRemoved && o.BinData == cassette.ToString());

            Feed("installed");
            WaitFor(() => !Receiver.IsCassettedRemoved);
            Assert.Equal(PR_ERROR_TYPE.BLOCKED, Receiver.ErrorType);
            Assert.Equal(cassette, Db.LastOpenCassetteId);
        }
    }
}
