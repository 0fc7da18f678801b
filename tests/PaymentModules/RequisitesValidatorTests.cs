// The check of a payer's details: online through the stand-in terminal server (on the validation
// thread with its events, or at once), or locally for services that have no online check; the
// client's basket, the database and the server as the program joins them, the payments receiver
// a mock (the real one drives a bill validator).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Validation;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Language;
using Interfaces.PaymentReceiver;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Moq;
using PaymentModules;
using Tests.PaymentsSender;
using Xunit;

namespace Tests.PaymentModules
{
    public class RequisitesValidatorTests : TerminalTest
    {
        private readonly ClientServiceManager manager = new ClientServiceManager();
        private readonly List<PrState> states = new List<PrState>();
        private readonly List<RequisiteValidationArgs> changes = new List<RequisiteValidationArgs>();
        private readonly ManualResetEvent changed = new ManualResetEvent(false);
        private readonly ValidationParam account = new ValidationParam("ValidateAccount") { ShowValidationScreen = false };
        private readonly RequisitesValidator validator;
        private PrState state = PrState.ReadyToWork;

        public RequisitesValidatorTests()
        {
            var receiver = new Mock<IPaymentsReceiver>();
            receiver.Setup(o => o.State).Returns(() => state);
            receiver.Setup(o => o.SetState(It.IsAny<PrState>())).Callback<PrState>(o => { lock (states) states.Add(state = o); });
            Register(receiver.Object);
            Register<IClientServiceManager>(manager);
            Register<IClientService>(() => manager.CurrentItem);
            Register<IClientServiceContext>(new ClientServiceContext());
            Register(Mock.Of<IStatisticAccounter>());
            Register(Mock.Of<IServiceParametersProvider>());
            Register(Mock.Of<ILanguageContext>(o => o.Culture == CultureInfo.GetCultureInfo("uk-UA")));
            foreach (var id in new[] { 101, 102, 103 })
            {
                var info = NewService(id, 1, 1000, new[] { Fee(PaymentMethod.Cash, 0) });
                info.Service.OnlineValidation = id != 103;
                Db.UpdateServicesInfo(info, "hash");
            }
            validator = new RequisitesValidator();
            validator.ValidationChanged += (o, e) => { changes.Add(e); changed.Set(); };
        }

        /// <summary>
        /// Puts the service into the basket with an account number to check.
        /// </summary>
        private IClientService Take(int serviceId)
        {
            manager.AddService(Db.GetServiceInfo(serviceId));
            var item = manager.CurrentItem;
            item["account", VariableType.Requisite] = "42";
            return item;
        }

        private void Validate()
        {
            validator.BeginValidate(account);
            Assert.True(changed.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => !validator.ValidationInProgress, Wait));
        }

        [Fact]
        public void OnlineCheckHoldsAKioskLockAndAppliesTheServersVariables()
        {
            Server.State.Validation[101] = new OutValidateArgs
            {
                ValidateResult = true,
                Vars = new List<Variable>
                {
                    new Variable("fixed_price", "150.00", VariableType.None),
                    new Variable("serv_id_override", "102", VariableType.None),
                    new Variable("pay_min_override", "5", VariableType.None),
                    new Variable("pay_max_override", "900", VariableType.None)
                }
            };
            var item = Take(101);
            var completed = new ManualResetEvent(false);
            validator.ValidationCompleted += (o, e) => completed.Set();

            Validate();
            Assert.True(completed.WaitOne(Wait));
            Assert.Equal(ValidationStatus.Completed, changes.Single().Status);
            Assert.Equal(new[] { PrState.WaitingForValidationResult, PrState.ReadyToWork }, states.ToArray());
            var request = Server.Received<InValidateArgs>("ValidateExZip").Single();
            Assert.Equal(101, request.ServiceID);
            Assert.Equal("42", request.Props["account"]);
            Assert.Equal(item.KioskLockId, request.KioskLockId);
            Assert.Equal(TerminalId, (int)(item.KioskLockId >> 32));
            Assert.True(item.IsValid);
            Assert.Equal(150m, item.UserMoneyInput);
            Assert.Equal(102, item.ServiceId);
            Assert.Equal(5m, item.Service.Service.PayMin);
            Assert.Equal(900m, item.Service.Service.PayMax);

            validator.CloseKioskLock();
            Assert.Equal(0, item.KioskLockId);
            Assert.Equal(request.KioskLockId, Db.NotClosedKioskLocks.Single().kioskLockId);
        }

        [Fact]
        public void AFailedOnlineCheckIsTriedOnceMoreAndThenFails()
        {
            Server.State.Validation[101] = null;
            var item = Take(101);
            var failed = new ManualResetEvent(false);
            validator.ValidationFailed += (o, e) => failed.Set();

            Validate();
            Assert.True(failed.WaitOne(Wait));
            Assert.Equal(ValidationStatus.Failed, changes.Single().Status);
            Assert.Equal(2, Server.Received<InValidateArgs>("ValidateExZip").Count);
            Assert.False(item.IsValid);
        }

        [Fact]
        public void ImmediateCheckAsksTheServerOnceWhileItsAnswerIsCached()
        {
            Server.State.Validation[101] = new OutValidateArgs { ValidateResult = true, СacheExpirationDate = DateTime.Now.AddHours(1) };
            var item = Take(101);

            Assert.True(validator.Validate(item).ValidateResult);
            Assert.True(item.IsValid);
            Assert.NotEqual(0, item.KioskLockId);
            var request = Server.Received<InValidateArgs>("ValidateExZip").Single();
            Assert.True(SpinWait.SpinUntil(() => Db.GetCachedRequest(request) != null, Wait));

            item.IsValid = false;
            Assert.True(validator.Validate(item).ValidateResult);
            Assert.True(item.IsValid);
            Assert.Single(Server.Received<InValidateArgs>("ValidateExZip"));
        }

        [Fact]
        public void ServicesWithoutOnlineCheckAreValidHere()
        {
            var item = Take(103);

            Validate();
            Assert.Equal(ValidationStatus.Completed, changes.Single().Status);
            Assert.True(item.IsValid);
            Assert.Equal(0, item.KioskLockId);
            item.IsValid = false;
            Assert.True(validator.Validate(item).ValidateResult);
            Assert.True(item.IsValid);
            Assert.Empty(Server.Calls);
        }
    }
}
