// Cash for the customer's services: the escrow decision on each bill, the payment and its bills
// stored as the bills are stacked, the session closed (paid, underpaid or with nothing paid) with
// its receipt, and the bills the device hands back or cannot read counted in the statistics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Validation;
using Interfaces.Modules;
using Interfaces.CashValidator.Enums;
using Interfaces.PaymentReceiver;
using PaymentModules;
using Xunit;

namespace Tests.PaymentsReceiver
{
    public class CashPaymentTests : ReceiverTest
    {
        private readonly X509Certificate2 certificate;
        // Made outside the test body: its AsyncOperation, which it never completes, would keep xunit
        // waiting at the body's end.
        private readonly RequisitesValidator requisites;

        public CashPaymentTests()
        {
            certificate = ImportCertificate(TerminalId, true);
            Start();
            requisites = new RequisitesValidator();
        }

        [Fact]
        public void StackedBillsMakeOnePaymentClosedWithItsReceipt()
        {
            var item = Choose(101, 10, 1000, "<check>%service_name% %total_cash_sum% %pay_id% %vaucher_value%</check>");
            // A voucher the server sent encrypted for this terminal.
            var voucher = ((RSA)certificate.PublicKey.Key).Encrypt(Encoding.UTF8.GetBytes("V-77"), RSAEncryptionPadding.Pkcs1);
            item["vaucher_crypt_value", VariableType.Internal] = Convert.ToBase64String(voucher);
            var validator = Receiver.Validator;
            var closed = 0;
            Receiver.PaymentOkClosed += (s, e) => closed++;

            Receiver.BeginReceive();
            Assert.Equal(PrState.Receiving, Receiver.State);
            Feed("100");
            WaitFor(() => item.TotalCashSum == 100m && !Receiver.IsBillStackingInProgress && validator.CurrentState == ValidatorState.Idling);
            Assert.Equal(TerminalId, item.PayId >> 32);
            Assert.Equal(100m, Db.GetPayment(item.PayId).CashAmount);
            Feed("50");
            WaitFor(() => item.TotalCashSum == 150m && !Receiver.IsBillStackingInProgress && validator.CurrentState == ValidatorState.Idling);
            Receiver.CompleteReceive();

            Assert.Equal(1, closed);
            Assert.Equal(PrState.Idle, Receiver.State);
            Assert.Equal(ValidatorState.Disabled, validator.CurrentState);
            var payment = Db.PaymentToSend("");
            Assert.Equal(item.PayId, payment.PayID);
            Assert.Equal(150m, payment.CashAmount);
            Assert.Equal(146.34m, payment.PayAmount);
            Assert.Equal(new decimal[] { 100, 50 }, payment.Bills.Select(o => o.Denomination));
            Assert.Equal(Db.LastOpenCassetteId, payment.Cassette.CassetteID);
            var receipt = "Service 101 150.00 " + item.PayId + " V-77";
            Assert.Equal("<check>" + receipt + "</check>", Db.GetPaymentCheck(item.PayId));
            // The print command of the payment page.
            Receiver.PrintChecks();
            WaitFor(() => File.ReadAllText(PrinterPort).Contains(receipt));
        }

        [Fact]
        public void CashIsTakenAfterTheServerHasCheckedTheRequisites()
        {
            Register<IConnectionManager>(Connection);
            Register<IPaymentsReceiver>(Receiver);
            Connect();
            var item = Choose(101, 10, 1000);
            item.Service.Service.OnlineValidation = true;
            Db.UpdateServicesInfo(item.Service, "hash");
            Server.State.Validation[101] = new OutValidateArgs { ValidateResult = true };
            var completed = new ManualResetEvent(false);
            requisites.ValidationCompleted += (s, e) => completed.Set();

            requisites.BeginValidate(new ValidationParam("ValidateAccount") { ShowValidationScreen = false });
            Assert.True(completed.WaitOne(Wait));
            WaitFor(() => !requisites.ValidationInProgress);
            Assert.Equal(PrState.Idle, Receiver.State);
            Receiver.BeginReceive();
            Feed("100");
            WaitFor(() => item.TotalCashSum == 100m && !Receiver.IsBillStackingInProgress);
            Receiver.CompleteReceive();
            Assert.Equal(item.KioskLockId, Server.Received<InValidateArgs>("ValidateExZip").Single().KioskLockId);
            Assert.Equal(100m, Db.PaymentToSend("").CashAmount);
        }

        [Fact]
        public void EscrowReturnsTheBillsTheServiceCannotTakeAndCountsThem()
        {
            Db.UpdateBillAcceptInfos(new List<BillAcceptInfo> { new BillAcceptInfo { Denomination = 500, Allowed = false } });
            Db.UpdateStatisticsTypes(new List<StatisticType>
            {
                new StatisticType { StatisticTypeID = (int)StatisticTypes.BillReturned, GroupPeriodType = (int)StatisticGroupPeriodType.Day },
                new StatisticType { StatisticTypeID = (int)StatisticTypes.BillRejected, GroupPeriodType = (int)StatisticGroupPeriodType.Day }
            });
            var item = Choose(101, 10, 100);
            item.Service.Service.FirstBill = 50;
            var told = new List<string>();
            Receiver.BillIncorrect += (s, e) => told.Add("not accepted " + e.Nominal);
            Receiver.MessageShow += (s, e) => told.Add("message " + e.Uid);
            Receiver.FirstBillIncorrect += (s, e) => told.Add("first bill " + e.Nominal);
            Receiver.PaymentAmountExceeded += (s, e) => told.Add("above " + e.Amount);
            var returned = new List<string>();
            Receiver.Validator.BillReturned += (s, e) => returned.Add(e.Denomination + " " + e.ValidatorCurrency);

            Receiver.BeginReceive();
            // Each check in turn: accepted nominals, currency, the 1-unit note, the first-bill
            // minimum, the maximum pay sum after the 2.5 % fee (195 of 200); 50 passes them all
            // and goes with the count of unreadable notes before it.
            Feed("500", "100 USD", "1", "20", "200", "reject", "50");
            WaitFor(() => item.TotalCashSum == 50m && !Receiver.IsBillStackingInProgress && Db.StatisticsToSend.Count == 6);

            Assert.Equal(new[] { "500 UAH", "100 USD", "1 UAH", "20 UAH", "200 UAH" }, returned);
            Assert.Equal(new[] { "not accepted 500", "message 1617", "first bill 50", "above 100" }, told);
            Assert.Equal(new[] { "1:1", "20:1", "100:1", "200:1", "500:1" }, Db.StatisticsToSend
                .Where(o => o.StatisticTypeID == (int)StatisticTypes.BillReturned).Select(o => o.StatisticObjectID + ":" + o.StatisticCount).OrderBy(o => o.Length).ThenBy(o => o));
            Assert.Single(Db.StatisticsToSend, o => o.StatisticTypeID == (int)StatisticTypes.BillRejected);
            Receiver.CompleteReceive();
            Assert.Equal(1, Db.PaymentToSend("").Bills.Single().UnsuccessfulTries);
        }

        [Fact]
        public void ClosingWithNothingCancelsAndClosingUnderpaidMarksThePayment()
        {
            var item = Choose(101, 100, 1000);
            var closes = new List<string>();
            Receiver.PaymentOkClosed += (s, e) => closes.Add("ok");
            Receiver.PaymentCancelClosed += (s, e) => closes.Add("cancel");

            Receiver.BeginReceive();
            Receiver.CompleteReceive();
            Assert.Equal(new[] { "cancel" }, closes);
            Assert.Equal(0L, item.PayId);

            Receiver.BeginReceive();
            Feed("50");
            WaitFor(() => item.TotalCashSum == 50m && !Receiver.IsBillStackingInProgress);
            Receiver.CompleteReceive();
            Assert.Equal(new[] { "cancel", "ok" }, closes);
            Assert.Equal(PrState.Idle, Receiver.State);
            var payment = Db.GetPayment(item.PayId);
            Assert.Equal(16, payment.StatusCodeId);
            Assert.Contains("48.78", payment.PayDesc);
            Assert.Equal(payment.PayID, Db.PaymentToSend("").PayID);
        }
    }
}
