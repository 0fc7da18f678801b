// The payments sender as the program starts it: its backlog gate over the unsent payments in the
// database, and what it delivers to the stand-in terminal server once connected.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService;
using Interfaces.UI;
using Moq;
using Tests.BusinessObjects;
using Xunit;
using Sender = PaymentsSender.PaymentsSender;

namespace Tests.PaymentsSender
{
    public class PaymentsSenderTests : TerminalTest
    {
        private readonly Sender sender = new Sender();

        public override void Dispose()
        {
            sender.Uninitialize();
            base.Dispose();
        }

        /// <summary>
        /// A closed cash payment of 100 with one note, as the payments receiver stores it.
        /// </summary>
        private long ClosedPayment()
        {
            var payId = DispatcherCommon.GetUniqueId(TerminalId, true);
            var service = Mock.Of<IClientService>(s => s.PayId == payId && s.ServiceId == 10 && s.TotalCashSum == 100 && s.TotalPaySum == 98
                && s.TotalCommSum == 2 && s.PropsStr == "account=42;" && s.PaymentMethod == PaymentMethod.Cash && s.Variables == new List<Variable>());
            var transaction = Db.OpenPayment(service);
            Db.AddPaymentBill(transaction, payId, null, 100, 100, 98, 2);
            transaction.Commit();
            Db.ClosePayment(payId);
            return payId;
        }

        [Fact]
        public void PaymentsStayOffWhileTheBacklogIsAtTheLimitAndComeOnBelowIt()
        {
            Settings.NotSendPaymentsLimit = 1;
            var payId = ClosedPayment();
            var on = new ManualResetEvent(false);
            sender.EnableReceivePayments += (o, e) => on.Set();

            // Not connected, so nothing is sent and the backlog stays at the limit.
            sender.Initialize();
            Assert.False(on.WaitOne(2500));
            Assert.False(sender.ReceivePaymentsEnabled);

            Db.MarkPaymentAsSent(payId);
            Assert.True(on.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => sender.ReceivePaymentsEnabled, Wait));
            Assert.Empty(Server.Calls);
        }

        /// <summary>
        /// An IUIManager can be made only where PresentationCore is (not under Mono).
        /// </summary>
        [DataHolderRulesTests.WpfFact]
        public void PaymentsGoOffAtTheLimitOnlyWhileTheUserIsIdle()
        {
            Settings.NotSendPaymentsLimit = 1;
            var userActive = true;
            var ui = new Mock<IUIManager>();
            ui.Setup(o => o.IsUserActive).Returns(() => userActive);
            Register(ui.Object);
            var off = new ManualResetEvent(false);
            sender.DisableReceivePayments += (o, e) => off.Set();
            sender.Initialize();
            Assert.True(SpinWait.SpinUntil(() => sender.ReceivePaymentsEnabled, Wait));

            ClosedPayment();
            Assert.False(off.WaitOne(2500));
            userActive = false;
            Assert.True(off.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => !sender.ReceivePaymentsEnabled, Wait));
        }

        [Fact]
        public void UnsentPaymentsAndCassetteChangesAreDeliveredAndMarkedSent()
        {
            var cassetteId = Db.OpenCassette(1000, TerminalId);
            var payId = ClosedPayment();
            Connect();
            sender.Initialize();

            WaitForCalls("OpenCassette");
            var payment = Server.Received<Payment>("DeliveryPaymentZip").Single();
            Assert.Equal(payId, payment.PayID);
            Assert.Equal(100m, payment.Bills.Single().Denomination);
            Assert.Equal(cassetteId, Server.Received<Cassette>("OpenCassette").Single().CassetteID);
            Assert.True(SpinWait.SpinUntil(() => Db.InstalledCassette == null, Wait));
            Assert.Equal(0, Db.NotSendPaymentsCount);

            Db.CloseCassette(4, System.DateTime.UtcNow);
            WaitForCalls("CloseCassette");
            Assert.Equal(4, Server.Received<Cassette>("CloseCassette").Single().RemovedBy);
            Assert.True(SpinWait.SpinUntil(() => Db.RemovedCassette == null, Wait));
            // Every client taken for a pass is given back.
            Assert.True(SpinWait.SpinUntil(() => Connection.ActiveClientsCount == 0, Wait));
        }

        [Fact]
        public void ACassetteInstalledAndRemovedWhileOfflineIsOpenedOnceAndThenClosed()
        {
            var cassetteId = Db.OpenCassette(1000, TerminalId);
            ClosedPayment();
            Db.CloseCassette(4, System.DateTime.UtcNow);
            Connect();
            sender.Initialize();

            WaitForCalls("CloseCassette");
            Assert.True(SpinWait.SpinUntil(() => Connection.ActiveClientsCount == 0, Wait));
            Assert.Equal(cassetteId, Server.Received<Cassette>("OpenCassette").Single().CassetteID);
            Assert.Equal(cassetteId, Server.Received<Cassette>("CloseCassette").Single().CassetteID);
        }

        [Fact]
        public void PaymentNotificationsAreDeliveredAndMarkedSent()
        {
            var payId = ClosedPayment();
            Db.MarkPaymentAsSent(payId);
            Db.CreatePaymentNotification(new PaymentNotification { PayId = payId, NotifyBy = NotificationType.Email, Recipient = "a@b.c" });
            Connect();
            sender.Initialize();

            WaitForCalls("SendPaymentNotification");
            var notification = Server.Received<PaymentNotification>("SendPaymentNotification").Single();
            Assert.Equal(payId, notification.PayId);
            Assert.Equal("a@b.c", notification.Recipient);
            Assert.True(SpinWait.SpinUntil(() => Db.NotSendPaymentNotificationCount == 0, Wait));
        }
    }
}
