using System.Collections.Generic;
using Dispatcher.Xaml.Utilities.Converter;
using Garvifen.Common.BusinessObjects.Utilities;
using Utilities;
using Xunit;

namespace Tests.ProviderPages
{
    /// <summary>
    /// The amounts of the utility pages: a meter's sum from its formula over NCalc (CounterList).
    /// </summary>
    public class UtilityFormulaTests
    {
        private static Utility Meter(string formula, string sum = null)
        {
            return new Utility
            {
                Parameters = new List<UtilityParameter>
                {
                    new UtilityParameter { Name = "previous", Value = "100" },
                    new UtilityParameter { Name = "current", Value = "112" },
                    new UtilityParameter { Name = "tariff", Value = "4.25" },
                    new UtilityParameter { Name = "sum", Formula = formula, Value = sum, IsSumToPay = true }
                }
            };
        }

        [Fact]
        public void TheSumToPayComesFromTheFormulaWhetherItGivesAWholeNumberOrNot()
        {
            Assert.Equal(51m, UtilityConverterHelper.CalculateFormula(Meter("(%current%-%previous%)*%tariff%")));
            // A formula over whole numbers only: NCalc answers with an int.
            Assert.Equal(12m, UtilityConverterHelper.CalculateFormula(Meter("%current%-%previous%")));

            var meter = Meter("(%current%-%previous%)*%tariff%");
            UtilityConverterHelper.SetAmountFromFormula(meter);
            Assert.Equal("51.00", meter.Parameters[3].Value);
        }

        [Fact]
        public void AWrittenSumOfAThousandOrMoreFeedsTheNextFormula()
        {
            var meter = Meter("(%current%-%previous%)*%tariff%");
            meter.Parameters[2].Value = "200";
            meter.Parameters.Add(new UtilityParameter { Name = "total", Formula = "%sum%+0.5" });
            // What the meter's edit page writes into a read-only formula parameter.
            meter.Parameters[3].Value = ValueFormatter.FormatAmount(UtilityConverterHelper.CalculateFormula(meter, meter.Parameters[3]), "N2");

            Assert.Equal("2400.00", meter.Parameters[3].Value);
            Assert.Equal(2400.5m, UtilityConverterHelper.CalculateFormula(meter, meter.Parameters[4]));
        }

        [Fact]
        public void WithoutAFormulaTheSumIsTheValueAndWithoutASumParameterItIsZero()
        {
            Assert.Equal(37.5m, UtilityConverterHelper.CalculateFormula(Meter(null, "37.50")));
            var meter = Meter(null, "37.50");
            meter.Parameters[3].IsSumToPay = false;
            Assert.Equal(0m, UtilityConverterHelper.CalculateFormula(meter));
        }
    }
}
