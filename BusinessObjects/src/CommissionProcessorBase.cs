/*
 * Fee arithmetic over a service's fee rules. A rule applies when the payment time falls in its
 * date range and time-of-day window and the amount credited to the service falls in its amount
 * range; the first such rule in list order wins. Its fee is bounded by CommissionMin and
 * CommissionMax and then rounded to RoundGrain (0.01 when unset). Going from a pay sum the fee is
 * added on top; going from a cash sum the fee is the part of the cash that is not credited. How a
 * rule's rate and fixed part make the fee is up to the derived processor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Garvifen.Common.BusinessObjects
{
    public abstract class CommissionProcessorBase
    {
        /// <summary>
        /// Переменная, в которой сервер (например, ответ онлайн-проверки) передаёт дополнительную
        /// комиссию к платежу.
        /// </summary>
        public const string AdditionalCommissionVariable = "additional_commission";

        /// <summary>
        /// Fee of the rule for an amount credited to the service, before bounds and rounding.
        /// </summary>
        protected abstract decimal FeeByPaySum(Commission commission, decimal paySum);

        /// <summary>
        /// Fee of the rule contained in a cash sum, before bounds and rounding.
        /// </summary>
        protected abstract decimal FeeByCashSum(Commission commission, decimal cashSum);

        /// <summary>
        /// Комиссия сверх суммы к зачислению; 0 и commission = null, если ни одно правило не подходит.
        /// </summary>
        public decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime time, out Commission commission)
        {
            commission = Applicable(commissions, time).FirstOrDefault(o => InAmountRange(o, paySum));
            return commission == null ? 0 : Adjust(commission, FeeByPaySum(commission, paySum));
        }

        /// <summary>
        /// Комиссия, содержащаяся во внесённой сумме; правило выбирается по сумме к зачислению,
        /// которая при нём остаётся.
        /// </summary>
        public decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime time, out Commission commission)
        {
            foreach (var item in Applicable(commissions, time))
            {
                var fee = Adjust(item, FeeByCashSum(item, cashSum));
                if (InAmountRange(item, cashSum - fee))
                {
                    commission = item;
                    return fee;
                }
            }
            commission = null;
            return 0;
        }

        /// <summary>
        /// Правило, по которому берётся комиссия с полученной суммы.
        /// </summary>
        public Commission GetRequiredCommission(IList<Commission> commissions, decimal totalSumReceived, DateTime time)
        {
            Commission commission;
            CommissionByCashSum(commissions, totalSumReceived, time, out commission);
            return commission;
        }

        /// <summary>
        /// Значение переменной additional_commission (число в инвариантной культуре), иначе 0.
        /// </summary>
        public decimal AdditionalCommission(IEnumerable<Variable> variables)
        {
            var variable = variables == null ? null : variables.FirstOrDefault(o => o.Name == AdditionalCommissionVariable);
            decimal result;
            if (variable == null || variable.Value == null ||
                !decimal.TryParse(Convert.ToString(variable.Value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return 0;
            return result;
        }

        private static IEnumerable<Commission> Applicable(IEnumerable<Commission> commissions, DateTime time)
        {
            if (commissions == null) return Enumerable.Empty<Commission>();
            var day = time.TimeOfDay;
            return commissions.Where(o =>
                (!o.DateFrom.HasValue || o.DateFrom.Value.Date <= time.Date) &&
                (!o.DateTo.HasValue || time.Date <= o.DateTo.Value.Date) &&
                InTimeWindow(o.TimeFrom, o.TimeTo, day));
        }

        private static bool InTimeWindow(DateTime? from, DateTime? to, TimeSpan time)
        {
            if (from.HasValue && to.HasValue && from.Value.TimeOfDay > to.Value.TimeOfDay)
                return time >= from.Value.TimeOfDay || time <= to.Value.TimeOfDay;
            return (!from.HasValue || from.Value.TimeOfDay <= time) && (!to.HasValue || time <= to.Value.TimeOfDay);
        }

        private static bool InAmountRange(Commission commission, decimal amount)
        {
            return (!commission.AmountFrom.HasValue || commission.AmountFrom.Value <= amount) &&
                   (!commission.AmountTo.HasValue || amount <= commission.AmountTo.Value);
        }

        private static decimal Adjust(Commission commission, decimal fee)
        {
            if (commission.CommissionMin.HasValue && fee < commission.CommissionMin.Value) fee = commission.CommissionMin.Value;
            if (commission.CommissionMax.HasValue && fee > commission.CommissionMax.Value) fee = commission.CommissionMax.Value;

            var grain = commission.RoundGrain.GetValueOrDefault() > 0 ? commission.RoundGrain.Value : 0.01m;
            var down = commission.RoundLeft.GetValueOrDefault();
            var up = commission.RoundRight.GetValueOrDefault();
            var units = fee / grain;
            if (down && !up) units = Math.Floor(units);
            else if (up && !down) units = Math.Ceiling(units);
            else units = Math.Round(units, MidpointRounding.AwayFromZero);
            return units * grain;
        }
    }
}
