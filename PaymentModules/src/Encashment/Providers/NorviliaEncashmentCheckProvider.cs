/*
 * Builds an encashment receipt from caller context parameters. Create checks that cassette_id,
 * user_name and user_login are present and copies every supplied parameter. It then adds a bill
 * table and totals for the cassette, the kiosk header, footer and address, the terminal number, a
 * barcode value and the removal time. The database, kiosk and barcode services are resolved lazily
 * through DependencyManager on first use and cached in fields.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using BarCodeDesigner;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.Common.BusinessObjects;
using PaymentModules.Properties;
using Utilities;

namespace PaymentModules.Encashment.Providers
{
    public class NorviliaEncashmentCheckProvider : IEncashmentCheckProvider
    {
        /// <summary>
        /// If any of these is missing, Create throws InvalidContextParamsException;
        /// StringDictionary keys are case-insensitive.
        /// </summary>
        private readonly string[] _requiredParams = { "cassette_id", "user_name", "user_login" };
        private IDBPaymentContext _paymentContextManager;
        private IDBKioskData _kioskData;
        private IBarCodeDesigner _barCodeDesigner;
        
        public IDBPaymentContext PaymentContextManager
        {
            get
            {
                return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>());
            }
        }

        public IDBKioskData KioskData
        {
            get
            {
                return _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());
            }
        }
        
        public IBarCodeDesigner BarCodeDesigner
        {
            get
            {
                return _barCodeDesigner ?? (_barCodeDesigner = DependencyManager.Resolve<IBarCodeDesigner>());
            }
        }

        public CheckToPrint Create(StringDictionary contextParams)
        {
            if (ValidateParams(contextParams))
            {
                StringDictionary checkParams = new StringDictionary();

                // Caller parameters such as user_name pass through to the template unchanged.
                foreach (string key in contextParams.Keys)
                {
                    checkParams.Add(key, contextParams[key]);
                }

                // Throws FormatException if cassette_id is not an integer.
                var cassetteId = Convert.ToInt64(contextParams["cassette_id"]);
                int totalBillsCount = 0;
                decimal totalAmount = 0.0M;
                string billsInfo = string.Empty;

                foreach (var billsInfoRecord in PaymentContextManager.GetCassetteBillsInfo(cassetteId))
                {
                    // Writes three right-aligned 12-character columns: denomination, count and
                    // subtotal. For example, a denomination of 100 with 5 bills gives 100, 5 and
                    // 500, each padded to width 12.
                    billsInfo += string.Format("{0,12}{1,12}{2,12}\r\n", billsInfoRecord.Denomination,
                                               billsInfoRecord.BillsCount,
                                               billsInfoRecord.Denomination*billsInfoRecord.BillsCount);
                    totalBillsCount += billsInfoRecord.BillsCount;
                    totalAmount += billsInfoRecord.Denomination*billsInfoRecord.BillsCount;
                }

                // Drops the final CRLF; an empty cassette leaves the table empty and both totals
                // at zero.
                if (!string.IsNullOrEmpty(billsInfo))
                {
                    billsInfo = billsInfo.TrimEnd('\r', '\n');
                }

                // Padding the count to 24 characters puts it under the count column and the amount
                // under the subtotal column.
                string totalInfo = string.Format("{0,24}{1,12}", totalBillsCount, totalAmount);

                // Add throws ArgumentException if the caller already supplied any of these keys.
                checkParams.Add("header", KioskData.GetKioskProperty(KioskPropertyKeys.кUniversalCheckHeaderPath));
                checkParams.Add("footer", KioskData.GetKioskProperty(KioskPropertyKeys.кUniversalCheckFooterPath));
                checkParams.Add("terminal_addr", KioskData.GetKioskProperty(KioskPropertyKeys.кTerminalAddress));
                checkParams.Add("terminal_id", Garvifen.Terminal.Modules.Certificates.TerminalID.ToString(CultureInfo.InvariantCulture));

                // Uses the context's LastRemovedCassette, not the cassette_id parameter.
                string cassetteIdBase36 =
                    BarCodeDesigner.MakeBarCode(PaymentContextManager.LastRemovedCassette);
                checkParams.Add("cassette_id_base36", cassetteIdBase36);

                DateTime? removedTime = PaymentContextManager.GetCassetteRemovedTime(cassetteId);
                // A missing removal time prints DateTime.MinValue.
                DateTime localRemovedTime = removedTime != null
                                                ? removedTime.GetValueOrDefault().ToLocalTime()
                                                : DateTime.MinValue;
                // The slashes become the current culture's date separator, because no format
                // provider is passed.
                checkParams.Add("date_time", localRemovedTime.ToString("dd/MM/yyyy HH:mm:ss"));

                checkParams.Add("bills_info", billsInfo);
                checkParams.Add("total_info", totalInfo);

                string checkTemplate = Resources.EncashCheckTemplate;

                return new CheckToPrint { Parameters = checkParams, Template = checkTemplate };
            }

            throw new InvalidContextParamsException {ContextParams = contextParams};
        }

        private bool ValidateParams(StringDictionary contextParams)
        {
            return _requiredParams.All(contextParams.ContainsKey);
        }
    }
}
