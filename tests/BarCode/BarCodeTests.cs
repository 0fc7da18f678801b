// The encashment bag of a removed cassette: the flat barcode made of the kiosk's site and id and
// the cassette's total in kopecks, and the bag with one row per denomination.
using System.Collections.Generic;
using System.Linq;
using BarCodeDesigner;
using Garvifen.Common.BusinessObjects;
using Tests.ClientServices;
using Xunit;

namespace Tests.BarCode
{
    public class BarCodeTests : KioskTest
    {
        private readonly Cassette cassette = new Cassette
        {
            CassetteID = 4294967301,
            BillsInfos = new List<BillsInfo>
            {
                new BillsInfo { Denomination = 50, BillsCount = 2 },
                new BillsInfo { Denomination = 100, BillsCount = 1 },
                new BillsInfo { Denomination = 1000, BillsCount = 1 }
            }
        };

        [Fact]
        public void BarCodeCarriesSiteKioskAndSumInKopecks()
        {
            Db.UpdateKioskProperty("DBAlias", "ABC");
            Db.UpdateKioskProperty("KioskID", "17");
            Assert.Equal("0305" + "03" + "02" + "ABC" + "17" + "120000", new NorviliaFlatBarCodeDesigner().MakeBarCode(cassette));
        }

        [Fact]
        public void BagHasARowForEveryDenomination()
        {
            var bag = new MoneyBagFactory().Create(cassette);
            Assert.Equal("4294967301", bag.BagNumber);
            var hryvnias = bag.CurrencyList.Single();
            Assert.Equal("980", hryvnias.NumericCode);
            Assert.Equal(new decimal[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 }, hryvnias.List.Select(o => o.Denomination));
            var fifty = hryvnias.List.Single(o => o.Denomination == 50);
            Assert.Equal(2, fifty.Amount);
            Assert.Equal(100m, fifty.Sum);
            Assert.Equal(200m, hryvnias.List.Sum(o => o.Sum));
        }
    }
}
