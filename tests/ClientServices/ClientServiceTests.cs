// The customer's basket and session over services read from the database: totals and payment
// methods of several services, taking a service and routing to its validation page, one payment's
// money figures through the commission processors, and the variable views. The screens (the
// IUIManager of the WPF program) can't be loaded under Mono, so the session is driven through
// ChangeUpService, the part of LoadService before it opens the page.
using System;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Interfaces.PaymentReceiver;
using Moq;
using Xunit;

namespace Tests.ClientServices
{
    public class ClientServiceTests : KioskTest
    {
        private readonly ClientServiceManager manager = new ClientServiceManager();
        private readonly ClientServiceContext context = new ClientServiceContext();

        public ClientServiceTests()
        {
            Register<IPaymentsReceiver>(new Mock<IPaymentsReceiver>().Object);
            var dictionary = RegisterSession(manager, context);

            // 2.5 % in cash, 1 % by card; the second service takes cash only, 3 of fee.
            SaveService(101, 10, 1000, new[] { Fee(PaymentMethod.Cash, 0.025m), Fee(PaymentMethod.BankCard, 0.01m) },
                Param(1, "EntryPage", "Zalvetia/CredentialsEnter"), Param(2, "ServiceIdentity", "acc-101"));
            SaveService(102, 20, 500, new[] { Fee(PaymentMethod.Cash, 0, 3) }, Param(1, "EntryPage", "Other/Enter"));
            SaveService(103, 1, 100, new Commission[0],
                Param(1, "EntryPage", "Other/Enter"), Param(2, "ExpirationDate", DateTime.Now.AddDays(-1).ToString()));
            SaveService(104, 1, 100, new Commission[0]);
            dictionary.Load();
        }

        [Fact]
        public void BasketSumsItsServicesAndPaysByTheMethodsAllOfThemTake()
        {
            Assert.True(manager.IsDefaultState);
            context.ChangeUpService(101);
            manager.AddService(Db.GetServiceInfo(102));

            Assert.Equal(2, manager.ClientServices.Count);
            Assert.Equal(1, manager.CurrentIndex);
            Assert.Equal("Other/Enter", manager.CurrentItem.EntryPage);
            // 10 + 0.25 and 20 + 3, rounded up to whole money.
            Assert.Equal(34m, manager.RequiredCash);
            manager[0].TotalCashSum = 51.25m;
            manager[1].TotalCashSum = 23m;
            Assert.Equal(74.25m, manager.PaidCash);
            // 1000 + 25 - 50 still fits the first, 500 + 3 - 20 the second.
            Assert.Equal(975m + 483m, manager.MaxPossibleCash);
            Assert.False(manager.AllMoneyReceived);
            manager[0].UserMoneyInput = 50m;
            manager[1].IsDelivery = true;
            Assert.True(manager.AllMoneyReceived);

            Assert.Equal(new[] { PaymentMethod.Cash }, context.AvailablePaymentMethods);
            context.PayMethod = PaymentMethod.BankCard;
            Assert.Equal(PaymentMethod.Cash, context.PayMethod);
            manager.RemoveVariable(1);
            Assert.Equal(new[] { PaymentMethod.Cash, PaymentMethod.BankCard }, context.AvailablePaymentMethods);
            Assert.Equal(PaymentMethod.BankCard, context.PayMethod);
            manager[0].PaymentMethod = PaymentMethod.Cash;
            context.EnsureCorrectPaymentMethod();
            Assert.Equal(PaymentMethod.BankCard, manager[0].PaymentMethod);

            manager.RemoveCurrentVariable();
            Assert.True(manager.IsDefaultState);
            context.Clear();
            Assert.False(context.NCPContext.IsContextActive);
        }

        [Fact]
        public void SessionTakesTheServiceWithItsEntryPageAndRoutesItsValidation()
        {
            context.ChangeUpService(101);
            Assert.Equal(101, context.CurrentServiceID);
            Assert.Equal("Zalvetia/CredentialsEnter", manager.CurrentItem.EntryPage);
            Assert.Equal(ServiceStatus.Activated, context.CurrentServiceStatus);
            Assert.Equal("Zalvetia/ZalvetiaResult", context.GetValidationPage());
            context.ChangeUpService(999);
            Assert.Equal(101, context.CurrentServiceID);
            // A service with no entry page of its own loads nothing, not the page the item held.
            Assert.False(context.LoadService(Db.GetServiceInfo(104)));
            Assert.Equal(104, context.CurrentServiceID);
            context.ChangeUpService(101);
            Assert.Equal(ServiceStatus.Expired, context.GetServiceStatus(Db.GetServiceInfo(103)));
            Assert.Equal(101, Db.ServiceByIdentity("acc-101").Service.ServiceID);

            // Pages of no known entry are chosen by what validation returned.
            context.ChangeUpService(102);
            var item = manager.CurrentItem;
            Assert.Equal(string.Empty, context.GetValidationPage(item));
            item["amountenter"] = "no";
            Assert.Equal(string.Empty, context.GetValidationPage(item));
            item["amountenter"] = "True";
            Assert.Equal("MiddlewarePages/ServiceMoneyAmountEnter", context.GetValidationPage(item));
            item["utilities_input_xml"] = "<x/>";
            Assert.Equal("Utilities/CounterList", context.GetValidationPage(item));

            // Before payment the services validation did not pass are dropped.
            manager.AddService(Db.GetServiceInfo(101));
            manager[0].IsValid = true;
            context.InvalidateLastService();
            Assert.True(context.RemoveInvalidServices());
            Assert.Equal(102, manager.CurrentItem.ServiceId);
            Assert.Equal(1, manager.ClientServices.Count);
        }

        [Fact]
        public void OnePaymentSplitsCashIntoPaySumAndFeeByItsMethod()
        {
            var data = new ClientServiceData(Db.GetServiceInfo(101)) { TotalCashSum = 102.5m };
            Assert.Equal(100m, data.TotalPaySum);
            Assert.Equal(2.5m, data.TotalCommSum);
            Assert.Equal(0.025m, data.UsedCommission.CommissionRate.Value);

            // By card the fee is a share of the whole sum: 1.025 rounds to 1.03.
            data.PaymentMethod = PaymentMethod.BankCard;
            Assert.Equal(101.47m, data.TotalPaySum);
            Assert.Equal(1.03m, data.TotalCommSum);

            // A fixed price: the cash it asks for credits exactly that price.
            data.PaymentMethod = PaymentMethod.Cash;
            data.SetFixedPrice(200m);
            Assert.Equal(205m, data.UserMoneyCash);
            data.TotalCashSum = data.UserMoneyCash.Value;
            Assert.Equal(200m, data.TotalPaySum);
            Assert.Equal(5m, data.TotalCommSum);
            Assert.True(data.IsMoneyAmountValid());
            Assert.False(data.IsMoneyAmountValid(1000.01m));

            // An additional fee from validation is added to every fee.
            data["additional_commission", VariableType.None] = "1.5";
            Assert.Equal(6.5m, data.CommissionByPaySum(200m));
        }

        [Fact]
        public void PropertiesStringEscapesSeparatorsAndVariableViewsFilterByType()
        {
            context.ChangeUpService(101);
            context.AllVariables["account", VariableType.Requisite] = "a=b;c";
            manager.CurrentItem["note"] = "internal";

            Assert.Equal("account=a%3Db%3Bc;", manager.CurrentItem.PropsStr);
            // What the customer types is a requisite too.
            context.UserVariables["phone"] = "050";
            Assert.Equal("050", context.UserVariables["phone"]);
            Assert.Null(context.UserVariables["note"]);
            Assert.Equal("a=b;c", context.AllVariables["account"]);
            Assert.True(context.UserVariables.HasVariable("PHONE"));
            Assert.False(context.UserVariables.Remove("note"));
            Assert.True(context.AllVariables.Remove("account"));
            Assert.Equal("phone=050;", manager.CurrentItem.PropsStr);
            // The other kinds the pages put the server's values under go too; cached data does not.
            context.UserVariables["end_station_id", VariableType.Text] = 5;
            context.AllVariables["street_id", VariableType.Persistent] = 7;
            context.AllVariables["cached", VariableType.Integer] = 1;
            Assert.Equal("street_id=7;end_station_id=5;phone=050;", manager.CurrentItem.PropsStr);
        }
    }
}
