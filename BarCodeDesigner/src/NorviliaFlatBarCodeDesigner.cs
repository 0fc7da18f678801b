/*
 * Builds a cassette barcode string from two kiosk properties and the cassette's total in kopecks.
 * The kiosk data service is resolved lazily on first use and cached. Convert looks up a single
 * kiosk property by a string key.
 */
using System.Collections.Generic;
using System.Linq;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.Common.BusinessObjects;
using Utilities;

namespace BarCodeDesigner
{
    public class NorviliaFlatBarCodeDesigner : IBarCodeDesigner
    {
        /// <summary>
        /// Fixed prefix that starts every barcode.
        /// </summary>
        private const string BarCodeType = "0305";

        private IDBKioskData _kioskData;
        public IList<string> FlatBarCodeString { get; set; }

        protected IDBKioskData KioskData
        {
            // Resolved on first access only; later calls reuse the cached instance.
            get { return _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>()); }
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string parameter becomes an empty key.
            var parameterString = parameter as string ?? string.Empty;

            return KioskData.GetKioskProperty(parameterString);
       }
       
        public string MakeBarCode(Cassette moneyBag)
        {
            // Example: two 50s and one 100 give 200 hryvnias, so the sum is 20000 kopecks.
            decimal sum = moneyBag.BillsInfos.Sum(x => x.Denomination*x.BillsCount)*100; // переводим в копейки

            string cityCode = KioskData.GetKioskProperty(KioskPropertyKeys.DBAlias);
            string cityCodeLength = cityCode.Length.ToString("00");

            string kioskId = KioskData.GetKioskProperty(KioskPropertyKeys.KioskID);
            string kioskIdLength = kioskId.Length.ToString("00");

            // Example: site code "ABC" and kiosk "17" give "0305" + "03" + "02" + "ABC" + "17" +
            // "20000".
            return BarCodeType + cityCodeLength + kioskIdLength + cityCode + kioskId + sum;
        }
    }
}
