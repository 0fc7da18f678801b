/*
 * Parses a tariff string of four '|'-separated prices into the prices of the first, second and
 * third limit tiers and the benefit price, in that order.
 */
using System;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.SydaRen.Models
{
    public class SydaRenTariff
    {
        public SydaRenTariff(string data)
        {
            // Empty parts are kept. Three separators always give exactly four parts; a string with
            // more or fewer separators is rejected below.
            var values = data.Split(new[] { '|' });
            if (values.Length != 4)
                throw new ArgumentException(String.Format("Тарифы имеют некорректный формат (input:{0})", data));

            FirstLimitPrice = values[0].ParseDecimal();
            SecondLimitPrice = values[1].ParseDecimal();
            ThirdLimitPrice = values[2].ParseDecimal();
            BenefitPrice = values[3].ParseDecimal();
        }

        public decimal FirstLimitPrice { get; private set; }

        public decimal SecondLimitPrice { get; private set; }

        public decimal ThirdLimitPrice { get; private set; }

        public decimal BenefitPrice { get; private set; }
    }
}
