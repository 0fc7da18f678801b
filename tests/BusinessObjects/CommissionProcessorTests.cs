// Fee arithmetic of the commission processors that ClientServiceData runs for every payment.
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;
using Xunit;

namespace Tests.BusinessObjects
{
    public class CommissionProcessorTests
    {
        private static readonly DateTime Noon = new DateTime(2024, 5, 10, 12, 0, 0);
        private readonly CommissionProcessorStandart standart = new CommissionProcessorStandart();
        private readonly CommissionProcessorVat vat = new CommissionProcessorVat();

        private static decimal ByPay(CommissionProcessorBase processor, decimal paySum, params Commission[] rules)
        {
            Commission used;
            return processor.CommissionByPaySum(rules, paySum, Noon, out used);
        }

        private static decimal ByCash(CommissionProcessorBase processor, decimal cashSum, params Commission[] rules)
        {
            Commission used;
            return processor.CommissionByCashSum(rules, cashSum, Noon, out used);
        }

        [Fact]
        public void StandardFeeIsRateOfThePaySumPlusFixedPartOnTop()
        {
            var rule = new Commission { CommissionID = 7, CommissionRate = 0.02m, CommissionSum = 1m };
            Commission used;
            Assert.Equal(3m, standart.CommissionByPaySum(new[] { rule }, 100m, Noon, out used));
            Assert.Same(rule, used);
            // 103 in cash holds 100 for the service and 3 of fee.
            Assert.Equal(3m, ByCash(standart, 103m, rule));
        }

        [Fact]
        public void VatFeeIsRateOfTheWholeSum()
        {
            var rule = new Commission { CommissionRate = 0.02m };
            Assert.Equal(2m, ByCash(vat, 100m, rule));
            Assert.Equal(2m, ByPay(vat, 98m, rule));
        }

        [Fact]
        public void MinimumAndMaximumBoundTheFee()
        {
            var rule = new Commission { CommissionRate = 0.01m, CommissionMin = 5m, CommissionMax = 10m };
            Assert.Equal(5m, ByPay(standart, 100m, rule));
            Assert.Equal(10m, ByPay(standart, 5000m, rule));
            // From cash the bounded fee is what the cash keeps back: 50 cash gives 45 to pay.
            Assert.Equal(5m, ByCash(standart, 50m, rule));
            Assert.Equal(10m, ByCash(standart, 3000m, rule));
        }

        [Fact]
        public void AmountRangeOfTheCreditedSumChoosesTheRule()
        {
            var small = new Commission { CommissionID = 1, AmountTo = 100m, CommissionSum = 5m };
            var large = new Commission { CommissionID = 2, AmountFrom = 100.01m, CommissionRate = 0.01m };
            Assert.Equal(5m, ByPay(standart, 100m, small, large));
            Assert.Equal(10m, ByPay(standart, 1000m, small, large));
            // 104 in cash is 99 + 5 under the small rule; 202 is 200 + 2 under the large one.
            Assert.Equal(1, standart.GetRequiredCommission(new[] { small, large }, 104m, Noon).CommissionID);
            Assert.Equal(2, standart.GetRequiredCommission(new[] { small, large }, 202m, Noon).CommissionID);
        }

        [Fact]
        public void DateAndTimeWindowsLimitWhenARuleApplies()
        {
            var night = new Commission { CommissionID = 1, TimeFrom = new DateTime(1, 1, 1, 22, 0, 0), TimeTo = new DateTime(1, 1, 1, 6, 0, 0), CommissionSum = 9m };
            var expired = new Commission { CommissionID = 2, DateTo = new DateTime(2024, 5, 9), CommissionSum = 7m };
            var day = new Commission { CommissionID = 3, CommissionSum = 1m };
            var rules = new List<Commission> { night, expired, day };
            Commission used;
            standart.CommissionByPaySum(rules, 10m, new DateTime(2024, 5, 10, 23, 30, 0), out used);
            Assert.Equal(1, used.CommissionID);
            standart.CommissionByPaySum(rules, 10m, new DateTime(2024, 5, 10, 5, 0, 0), out used);
            Assert.Equal(1, used.CommissionID);
            standart.CommissionByPaySum(rules, 10m, Noon, out used);
            Assert.Equal(3, used.CommissionID);
            standart.CommissionByPaySum(rules, 10m, new DateTime(2024, 5, 9, 12, 0, 0), out used);
            Assert.Equal(2, used.CommissionID);
        }

        [Fact]
        public void FeeIsRoundedToTheGrainInTheRuleDirection()
        {
            var rule = new Commission { CommissionRate = 0.021m, RoundGrain = 1m };
            Assert.Equal(2m, ByPay(standart, 100m, rule));
            rule.RoundRight = true;
            Assert.Equal(3m, ByPay(standart, 100m, rule));
            rule.RoundRight = false;
            rule.RoundLeft = true;
            Assert.Equal(2m, ByPay(standart, 140m, rule));
            // Without a grain the fee goes to whole kopecks.
            Assert.Equal(0.33m, ByPay(standart, 33m, new Commission { CommissionRate = 0.01m }));
        }

        [Fact]
        public void NoApplicableRuleMeansNoFee()
        {
            Commission used;
            Assert.Equal(0m, standart.CommissionByCashSum(new[] { new Commission { AmountFrom = 500m, CommissionSum = 5m } }, 100m, Noon, out used));
            Assert.Null(used);
            Assert.Equal(0m, standart.CommissionByPaySum(null, 100m, Noon, out used));
        }

        [Fact]
        public void AdditionalCommissionComesFromItsVariable()
        {
            var variables = new List<Variable> { new Variable("account", "12", VariableType.Requisite) };
            Assert.Equal(0m, standart.AdditionalCommission(variables));
            variables.Add(new Variable(CommissionProcessorBase.AdditionalCommissionVariable, "2.50", VariableType.Internal));
            Assert.Equal(2.5m, standart.AdditionalCommission(variables));
        }
    }
}
