/*
 * Turns a cassette into a MoneyBag holding one hryvnia entry. That entry has a row for every
 * denomination in a fixed list.
 */
using System.Collections.Generic;
using System.Linq;
using BarCodeDesigner.Enums;
using Garvifen.Common.BusinessObjects;

namespace BarCodeDesigner
{
    public class MoneyBagFactory: IFactory<MoneyBag>
    {
        /// <summary>
        /// Fixed denominations, one output row each, in ascending order.
        /// </summary>
        private readonly decimal[] _nominals = new decimal[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 };

        public MoneyBag Create(Cassette cassette)
        {
            // The initializer replaces the list made by the constructor with a new empty one.
            var moneyBag = new MoneyBag
            {
                CurrencyList = new List<CurrencyCash>(),
                BagNumber = cassette.ToString()
            };

            var currencyCash = new CurrencyCash
            {
                NumericCode = ((int)CurrencyCode.Hryvnia).ToString(),
                List = MakeCurrencyList(cassette.BillsInfos)
            };

            moneyBag.CurrencyList.Add(currencyCash);

            return moneyBag;
        }

        private List<Bill> MakeCurrencyList(List<BillsInfo> bills)
        {
            // Denominations that are missing from the cassette get Amount 0. For a repeated
            // denomination only the first entry is counted. Cassette denominations that are not in
            // the fixed list are dropped.
            var bls = _nominals.Select(
                nominal => new Bill
                {
                    Amount = bills.Any(x => x.Denomination == nominal) ? bills.First(x => x.Denomination == nominal).BillsCount : 0, 
                    Denomination = nominal, 
                    IsExchange = false
                })
                .ToList();

            // Example: a row for denomination 100 with Amount 3 gets Sum 300.
            foreach (var bill in bls)
                bill.Sum = bill.Amount * bill.Denomination;

            return bls;
        }
    }
}
