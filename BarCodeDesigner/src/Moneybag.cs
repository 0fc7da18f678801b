/*
 * Plain data classes that describe a collection bag: a bag number, its currencies, and
 * per-denomination bill counts with their totals.
 */
using System.Collections.Generic;

namespace BarCodeDesigner
{
    public class MoneyBag
    {
        public MoneyBag()
        {
            // The list starts empty rather than null, so items can be added straight away.
            CurrencyList = new List<CurrencyCash>();
        }

        public string BagNumber { get; set; }
        public List<CurrencyCash> CurrencyList { get; set; }
    }

    public class CurrencyCash
    {
        public CurrencyCash()
        {
            List = new List<Bill>();
        }

        public string NumericCode { get; set; }
        public List<Bill> List { get; set; }
    }

    public class Bill
    {
        public int Amount { get; set; }
        public decimal Denomination { get; set; }
        /// <summary>
        /// Filled by the factory as Amount times Denomination.
        /// </summary>
        public decimal Sum { get; set; }
        public bool IsExchange { get; set; }
    }
}
