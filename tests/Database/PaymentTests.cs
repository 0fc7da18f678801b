// Payments as the payments receiver writes them (a payment opened for a client service, its notes
// added in the same transaction, child payments of one session), as the payments sender reads and
// marks them, and the cassettes and bill-acceptance rules the notes go with.
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService;
using Moq;
using Xunit;

namespace Tests.Database
{
    public class PaymentTests : DatabaseTest
    {
        private static IClientService Service(long payId, int serviceId, decimal cash, decimal pay)
        {
            return Mock.Of<IClientService>(s => s.PayId == payId && s.ServiceId == serviceId && s.TotalCashSum == cash && s.TotalPaySum == pay
                && s.TotalCommSum == cash - pay && s.PropsStr == "account=42;" && s.PaymentMethod == PaymentMethod.Cash
                && s.PaymentSource == PaymentSource.MainMenu && s.UtmTags == "utm=a"
                && s.Variables == new List<Variable> { new Variable("account", 42, VariableType.History), new Variable("hidden", 1, VariableType.Hidden) });
        }

        [Fact]
        public void APaymentSessionIsStoredWithItsNotesAndHandedToTheSender()
        {
            var cassette = Db.OpenCassette(1000, 7);
            var parentId = DispatcherCommon.GetUniqueId(7, true);
            var childId = DispatcherCommon.GetUniqueId(7, true);

            var transaction = Db.OpenPayment(Service(parentId, 10, 100, 98), null, null);
            Db.AddPaymentBill(transaction, parentId, null, 100, 100, 98, 2);
            transaction.Commit();
            transaction = Db.OpenPayment(Service(childId, 11, 50, 50), parentId, null);
            Db.AddPaymentBill(transaction, childId, parentId, 50, 50, 50, 0, 1, true);
            transaction.Commit();
            Assert.Equal(0, Db.NotSendPaymentsCount);

            Db.InsertPaymentParam(parentId, "PaymentCheck", "<check/>");
            Db.ClosePayment(parentId, 0, "ok");
            Db.ClosePayment(childId);
            Assert.Equal("<check/>", Db.GetPaymentCheck(parentId));
            Assert.Equal(2, Db.NotSendPaymentsCount);

            var payment = Db.PaymentToSend("");
            Assert.Equal(parentId, payment.PayID);
            Assert.Null(payment.ParentPayID);
            Assert.Equal(10, payment.ServiceID);
            Assert.Equal(100m, payment.CashAmount);
            Assert.Equal(2m, payment.CommAmount);
            Assert.Equal(5, payment.NcpId);
            Assert.Equal(PaymentSource.MainMenu, payment.PaymentSource);
            Assert.Equal("utm=a", payment.UtmTags);
            Assert.Equal(new decimal[] { 100, 50 }, payment.Bills.Select(b => b.Denomination));
            Assert.True(payment.Bills[1].Fake);
            Assert.Equal(cassette, payment.Cassette.CassetteID);
            Assert.Equal(new[] { "account=42", "PaymentCheck=<check/>" }, payment.Params.Select(p => p.Name + "=" + p.Value).OrderBy(p => p));
            Assert.Equal(childId, Db.PaymentToSend(parentId.ToString()).PayID);

            Db.MarkPaymentAsSent(parentId);
            Assert.Equal(childId, Db.PaymentToSend("").PayID);
            Assert.Equal(childId, Db.GetChildPayments(parentId).Single().PayID);
            Assert.Equal(parentId, Db.GetPayment(childId).ParentPayID);

            Db.CreatePaymentNotification(new PaymentNotification { PayId = parentId, NotifyBy = NotificationType.Email, Recipient = "a@b.c" });
            var notification = Db.NotificationToSend();
            Assert.Equal(NotificationType.Email, notification.NotifyBy);
            Assert.Equal("a@b.c", notification.Recipient);
            Db.MarkPaymentNotificationAsSent(parentId);
            Assert.Equal(0, Db.NotSendPaymentNotificationCount);
            Assert.Null(Db.NotificationToSend());
        }

        [Fact]
        public void OpenPaymentsAreClosedOnStartAndAChangedServiceIsKept()
        {
            var transaction = Db.OpenPayment(Service(1, 10, 20, 20));
            transaction.Commit();
            Db.ChangePayment(1, 12, "account=43;", 19, 1);

            Assert.Equal(1, Db.CloseAllPayments());
            var payment = Db.GetLastPayment();
            Assert.Equal(12, payment.ServiceID);
            Assert.Equal("account=43;", payment.Properties);
            Assert.Equal(1m, payment.CommAmount);
            Assert.Equal(1, Db.NotSendPaymentsCount);
        }

        [Fact]
        public void NotesCountIntoTheOpenCassetteUntilItIsRemoved()
        {
            var transaction = Db.AddPaymentBill(null, 1, null, 200, 200, 200, 0);
            transaction.Commit();
            var first = Db.OpenCassette(500, 7);
            Assert.Equal(1, Db.BindAllNullCassettePaymentsToLastCassette(first));
            Db.AddPaymentBill(null, 1, null, 200, 400, 400, 0).Commit();
            Db.AddPaymentBill(null, 1, null, 50, 450, 450, 0).Commit();

            Assert.Equal(first, Db.LastOpenCassetteId);
            Assert.Equal(500, Db.LastOpenCassette.Capacity);
            Assert.Equal(new[] { "200:2", "50:1" }, Db.GetCassetteBillsInfo(first).OrderByDescending(b => b.Denomination).Select(b => b.Denomination + ":" + b.BillsCount));
            Assert.Equal(first, Db.InstalledCassette.CassetteID);
            Db.MarkCassetteInstalledAsSent(first);
            Assert.Null(Db.InstalledCassette);

            var removedAt = new DateTime(2024, 5, 1, 10, 30, 0);
            Assert.Equal(first, Db.CloseCassette(3, removedAt));
            Assert.Equal(0, Db.LastOpenCassetteId);
            Assert.Equal(removedAt, Db.GetCassetteRemovedTime(first));
            Assert.Equal(3, Db.LastRemovedCassette.RemovedBy);
            Assert.Equal(3, Db.RemovedCassette.BillsInfos.Sum(b => b.BillsCount));
            Db.MarkCassetteRemovedAsSent(first);
            Assert.Null(Db.RemovedCassette);
            var second = Db.OpenCassette(500, 7);
            Assert.True(second > first);
            Assert.Equal(second, Db.LastCasetteId);

            Db.DeleteSentCassettesForPeriod(removedAt.AddDays(1));
            Assert.Null(Db.LastRemovedCassette);
        }

        [Fact]
        public void OnlyNotesMarkedNotAllowedAreRefused()
        {
            Assert.Equal(2, Db.UpdateBillAcceptInfos(new List<BillAcceptInfo> { new BillAcceptInfo { Denomination = 1, Allowed = false }, new BillAcceptInfo { Denomination = 500, Allowed = true } }));

            Assert.False(Db.CanAcceptBill(1));
            Assert.True(Db.CanAcceptBill(500));
            Assert.True(Db.CanAcceptBill(1000));
        }
    }
}
