/*
 * The fee taken as a share of the whole sum the customer pays, as a tax or a card charge is
 * counted: rate times the total plus the fixed part. From a pay sum P with rate r and fixed part s
 * the fee is (P * r + s) / (1 - r), so that it is again r of P plus the fee, plus s.
 */
namespace Garvifen.Common.BusinessObjects
{
    public class CommissionProcessorVat : CommissionProcessorBase
    {
        protected override decimal FeeByPaySum(Commission commission, decimal paySum)
        {
            var rate = commission.CommissionRate.GetValueOrDefault();
            return (paySum * rate + commission.CommissionSum.GetValueOrDefault()) / (1 - rate);
        }

        protected override decimal FeeByCashSum(Commission commission, decimal cashSum)
        {
            return cashSum * commission.CommissionRate.GetValueOrDefault() + commission.CommissionSum.GetValueOrDefault();
        }
    }
}
