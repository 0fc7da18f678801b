/*
 * The usual fee of a cash payment: rate times the amount credited plus the fixed part, paid on
 * top. From a cash sum C with rate r and fixed part s the credited amount is (C - s) / (1 + r).
 */
namespace Garvifen.Common.BusinessObjects
{
    public class CommissionProcessorStandart : CommissionProcessorBase
    {
        protected override decimal FeeByPaySum(Commission commission, decimal paySum)
        {
            return paySum * commission.CommissionRate.GetValueOrDefault() + commission.CommissionSum.GetValueOrDefault();
        }

        protected override decimal FeeByCashSum(Commission commission, decimal cashSum)
        {
            var paySum = (cashSum - commission.CommissionSum.GetValueOrDefault()) / (1 + commission.CommissionRate.GetValueOrDefault());
            return cashSum - paySum;
        }
    }
}
