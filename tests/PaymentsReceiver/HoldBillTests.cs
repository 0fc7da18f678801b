// A bill worth more than the chosen amount: the receiver keeps it in the validator past the
// device's own escrow time while the customer picks a service for the change, then it is spread
// over both; and a notification of the payment asked for by e-mail.
using System.Linq;
using System.Threading;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public class HoldBillTests : ReceiverTest
    {
        [Fact]
        public void AHeldBillWaitsForTheChangeServiceAndPaysBoth()
        {
            ImportCertificate(TerminalId);
            Start();
            SaveService(102, 1, 1000, new Commission[0]);
            var item = Choose(101, 10, 1000);
            item.SetFixedPrice(100m);
            Receiver.NeedAdditionalService += (s, e) => Receiver.HoldBill(30);

            Receiver.BeginReceive();
            Feed("200");
            WaitFor(() => Receiver.Validator.CurrentState == ValidatorState.Holding);
            // The device alone gives a bill back after ten seconds in escrow.
            Thread.Sleep(11000);
            Assert.Equal(ValidatorState.Holding, Receiver.Validator.CurrentState);
            var change = new ClientServiceData(Db.GetServiceInfo(102));
            change["phone", VariableType.Requisite] = "0501234567";
            // What ClientServiceContext.AddChangeService does before it closes the dialog (a WPF
            // window, not under Mono).
            change.PaymentSource = PaymentSource.ChangeCashUnit;
            Manager.AddVariable(change);
            Receiver.Validator.StackBill();
            WaitFor(() => change.TotalCashSum == 97.5m && !Receiver.IsBillStackingInProgress);
            Receiver.CompleteReceive();

            Assert.Equal(102.5m, Db.GetPayment(item.PayId).CashAmount);
            var child = Db.GetChildPayments(item.PayId).Single();
            Assert.Equal(change.PayId, child.PayID);
            Assert.Equal(97.5m, child.CashAmount);

            Assert.True(Receiver.SendPaymentNotification(new PaymentNotification { PayId = item.PayId, NotifyBy = NotificationType.Email, Recipient = "a@b.c" }));
            Assert.Equal("a@b.c", Db.NotificationToSend().Recipient);
        }
    }
}
