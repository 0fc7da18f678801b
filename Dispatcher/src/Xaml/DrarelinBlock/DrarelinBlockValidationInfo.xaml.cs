/*
 * Sends the customer on to the summary or payment step, and turns a ticket XML node into a flat
 * record. Both the Next button and an accepted dialog call the same UIDispatcher method, so either
 * way of confirming leads to the same next page. TicketBlockItem is filled once, in its
 * constructor. Each field comes from the child value with the matching upper-case underscore name,
 * read through DispatcherCommon.GetNodeValue. Text values are kept as returned. Money values are
 * parsed to decimal under the invariant culture, so one that cannot be parsed makes the
 * constructor throw.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.DrarelinBlock
{
    /// <summary>
    /// Interaction logic for DrarelinBlockValidationInfo.xaml
    /// </summary>
    public partial class DrarelinBlockValidationInfoClass : Page
    {
        #region .ctor

        public DrarelinBlockValidationInfoClass()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Uses the same call as DialogAccept, so the button and the dialog always lead to the same
        /// place.
        /// </summary>
        private void NextClick(object sender, System.Windows.RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        #endregion
    }

    /// <summary>
    /// Holds one ticket as public mutable fields. Nothing here checks how the amounts relate to
    /// each other.
    /// </summary>
    internal class TicketBlockItem
    {
        /// <summary>
        /// These string fields hold the node text as GetNodeValue returns it, with no trimming or
        /// format check. StartDate, StartTime, EndTime and EndDate stay text and are never parsed
        /// to dates here.
        /// </summary>
        public string TicketNumber;
        public string InternationalTrip;
        public string PassengerFullName;
        public string PassengerPhone;
        public string AgentName;
        public string AgentPhone;
        public string CarrierName;
        public string CarrierPhone;
        public string BusModel;
        public string NumberSeat;
        public string TripNumber;
        public string StartCity;
        public string StartDate;
        public string StartTime;
        public string EndCity;
        public string EndTime;
        public string TypeTariffName;
        /// <summary>
        /// These are amounts paired with their VAT. Each is read from its own element, not worked
        /// out from the others.
        /// </summary>
        public decimal Tariff;
        public decimal TariffVat;
        public decimal ForeignTariff;
        public decimal ForeignTariffVat;
        public decimal StationTax;
        public decimal StationTaxVat;
        public decimal InsuranceTax;
        public decimal InsuranceTaxVat;
        public decimal AgentTax;
        public decimal AgentTaxVat;
        /// <summary>
        /// Total is read as given. It is not summed from the tariff, tax and VAT fields above.
        /// </summary>
        public decimal Total;
        public string Note;
        public string Barcode;
        public string EndDate;
        public string StationName;
        public string InsuranceName;
        public string InsurancePhone;
        public string AgentReg;
        public string CarrierReg;
        public string InsuranceReg;
        public decimal TotalTariff;
        public decimal TotalTariffVat;
        public decimal ServiceTax;
        public decimal ServiceTaxVat;
        public decimal TotalAmount;
        public string CustomerName;
        public string CustomerPhone;
        public string CustomerAddress;
        public string AgentAddress;
        public string CarrierAddress;
        public string StationAddress;
        public string InsuranceAddress;

        /// <summary>
        /// Values are assigned in this order. If a decimal.Parse throws partway through, no object
        /// is returned, even though earlier fields were already set.
        /// </summary>
        public TicketBlockItem(System.Xml.XmlNode node)
        {
            // For example, the TICKET_NUMBER value becomes TicketNumber. Every field follows this
            // name pattern.
            TicketNumber = DispatcherCommon.GetNodeValue(node, "TICKET_NUMBER");
            PassengerFullName = DispatcherCommon.GetNodeValue(node, "PASSENGER_FULL_NAME");
            PassengerPhone = DispatcherCommon.GetNodeValue(node, "PASSENGER_PHONE");
            AgentName = DispatcherCommon.GetNodeValue(node, "AGENT_NAME");
            AgentPhone = DispatcherCommon.GetNodeValue(node, "AGENT_PHONE");
            CarrierName = DispatcherCommon.GetNodeValue(node, "CARRIER_NAME");
            CarrierPhone = DispatcherCommon.GetNodeValue(node, "CARRIER_PHONE");
            BusModel = DispatcherCommon.GetNodeValue(node, "BUS_MODEL");
            NumberSeat = DispatcherCommon.GetNodeValue(node, "NUMBER_SEAT");
            TripNumber = DispatcherCommon.GetNodeValue(node, "TRIP_NUMBER");
            InternationalTrip = DispatcherCommon.GetNodeValue(node, "INTERNATIONAL_TRIP");
            StartCity = DispatcherCommon.GetNodeValue(node, "START_CITY");
            StartDate = DispatcherCommon.GetNodeValue(node, "START_DATE");
            StartTime = DispatcherCommon.GetNodeValue(node, "START_TIME");
            EndCity = DispatcherCommon.GetNodeValue(node, "END_CITY");
            EndTime = DispatcherCommon.GetNodeValue(node, "END_TIME");
            TypeTariffName = DispatcherCommon.GetNodeValue(node, "TYPE_TARIFF_NAME");
            // NumberStyles.Float with the invariant culture allows leading and trailing spaces, a
            // sign, a '.' decimal point and an exponent. Thousands separators are not allowed. So
            // "1234.50" gives 1234.50 on any kiosk locale, "1.5E2" gives 150, and "1,234.50" or
            // "12,5" throws FormatException.
            Tariff = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TARIFF"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            TariffVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TARIFF_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            ForeignTariff = decimal.Parse(DispatcherCommon.GetNodeValue(node, "FOREIGN_TARIFF"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            ForeignTariffVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "FOREIGN_TARIFF_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            StationTax = decimal.Parse(DispatcherCommon.GetNodeValue(node, "STATION_TAX"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            StationTaxVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "STATION_TAX_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            InsuranceTax = decimal.Parse(DispatcherCommon.GetNodeValue(node, "INSURANCE_TAX"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            InsuranceTaxVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "INSURANCE_TAX_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            AgentTax = decimal.Parse(DispatcherCommon.GetNodeValue(node, "AGENT_TAX"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            AgentTaxVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "AGENT_TAX_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            Total = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TOTAL"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            Note = DispatcherCommon.GetNodeValue(node, "NOTE");
            Barcode = DispatcherCommon.GetNodeValue(node, "BARCODE");
            EndDate = DispatcherCommon.GetNodeValue(node, "END_DATE");
            StationName = DispatcherCommon.GetNodeValue(node, "STATION_NAME");
            InsuranceName = DispatcherCommon.GetNodeValue(node, "INSURANCE_NAME");
            InsurancePhone = DispatcherCommon.GetNodeValue(node, "INSURANCE_PHONE");
            AgentReg = DispatcherCommon.GetNodeValue(node, "AGENT_REG");
            CarrierReg = DispatcherCommon.GetNodeValue(node, "CARRIER_REG");
            InsuranceReg = DispatcherCommon.GetNodeValue(node, "INSURANCE_REG");
            // TotalTariff and TotalTariffVat are separate values from the node. They are not
            // recomputed from Tariff and ForeignTariff.
            TotalTariff = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TOTAL_TARIFF"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            TotalTariffVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TOTAL_TARIFF_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            ServiceTax = decimal.Parse(DispatcherCommon.GetNodeValue(node, "SERVICE_TAX"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            ServiceTaxVat = decimal.Parse(DispatcherCommon.GetNodeValue(node, "SERVICE_TAX_VAT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            // TotalAmount is also read as given. Nothing here checks it against Total or the
            // service tax.
            TotalAmount = decimal.Parse(DispatcherCommon.GetNodeValue(node, "TOTAL_AMOUNT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            CustomerName = DispatcherCommon.GetNodeValue(node, "CUSTOMER_NAME");
            CustomerPhone = DispatcherCommon.GetNodeValue(node, "CUSTOMER_PHONE");
            CustomerAddress = DispatcherCommon.GetNodeValue(node, "CUSTOMER_ADDRESS");
            AgentAddress = DispatcherCommon.GetNodeValue(node, "AGENT_ADDRESS");
            CarrierAddress = DispatcherCommon.GetNodeValue(node, "CARRIER_ADDRESS");
            StationAddress = DispatcherCommon.GetNodeValue(node, "STATION_ADDRESS");
            // InsuranceAddress is the last field read. All the address fields are text, like the
            // other non-amount fields.
            InsuranceAddress = DispatcherCommon.GetNodeValue(node, "INSURANCE_ADDRESS");
        }
    }
}
