/*
 * Collects each passenger's name and discount details for the selected trip and stores them as
 * numbered variables, then moves on to the agreement page. On initialization the passenger list is
 * taken from the TripInfoItem stored under "SelectedTripItem", and names saved earlier are copied
 * back into it so they reappear on return. On Next, old passenger entries are removed and the list
 * is written back as one set of keys per passenger, each suffixed with the zero-based passenger
 * index. TripInfoItem is built from a trip XML node and creates one PassengerInfoItem per TARIFF
 * child, which is where that list comes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Dispatcher.Context;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;

using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Drarelin
{
    public partial class EnterPassengerInfoClass
    {
        private List<PassengerInfoItem> passengerInfoList;
        public EnterPassengerInfoClass()
        {
            InitializeComponent();
        }
        protected override void OnInitialized(EventArgs e)
        {
            PassengerInfoList = ParsePassengerInfo();
            base.OnInitialized(e);
        }
        /// <summary>
        /// Returns the trip's own list instance, not a new list, so the names set here stay on the
        /// selected trip's passenger items. Keys use ItemNumber - 1 because ItemNumber is
        /// one-based: passenger 1 reads passenger_first_name_0.
        /// </summary>
        private List<PassengerInfoItem> ParsePassengerInfo()
        {
            var list = (ModuleContext.AllVariables.ValueFor<TripInfoItem>("SelectedTripItem").PassengerInfoList);
            foreach (var item in list)
            {
                item.FirstName = Variables.ValueFor<string>(string.Format("passenger_first_name_{0}", item.ItemNumber - 1));
                item.LastName = Variables.ValueFor<string>(string.Format("passenger_last_name_{0}", item.ItemNumber - 1));
            }
            return list;
        }

        public List<PassengerInfoItem> PassengerInfoList
        {
            get { return passengerInfoList; }
            // Raises the change notification only when a different list reference is assigned;
            // changing items inside the same list raises nothing here.
            set
            {
                if (passengerInfoList != value)
                {
                    passengerInfoList = value;
                    NotifyPropertyChanged("PassengerInfoList");
                }
            }
        }

        /// <summary>
        /// Clearing first drops entries left by an earlier pass, such as a passenger index that no
        /// longer exists. The agreement page opens only if every passenger has both names.
        /// </summary>
        private void NextMouseUp(object sender, RoutedEventArgs routedEventArgs)
        {
            ClearData();
            if (SaveData())
                UIDispatcher.LoadPage(@"Drarelin/DrarelinAgreement");
        }

        /// <summary>
        /// Stops at the first passenger with an empty first or last name, shows a message box and
        /// returns false, so the page does not advance; keys for passengers before it have already
        /// been written by then.
        /// </summary>
        private bool SaveData()
        {
            foreach (var item in PassengerInfoList)
            {
                if (!string.IsNullOrEmpty(item.FirstName))
                    UserVariables[string.Format("passenger_first_name_{0}", item.ItemNumber - 1)] = item.FirstName;
                else
                {
                    UIDispatcher.ShowTextMessageBox(1340, 10);
                    return false;
                }
                if (!string.IsNullOrEmpty(item.LastName))
                    UserVariables[string.Format("passenger_last_name_{0}", item.ItemNumber - 1)] = item.LastName;
                else
                {
                    UIDispatcher.ShowTextMessageBox(1340, 10);
                    return false;
                }
                // Birthday, student card and ISIC keys are written only when filled in, so after
                // ClearData a passenger without them has no such key at all.
                if (!string.IsNullOrEmpty(item.DateBirthday))
                    UserVariables[string.Format("passenger_birthday_{0}", item.ItemNumber - 1)] = item.DateBirthday;
                if (!string.IsNullOrEmpty(item.NumberStudentTicket))
                    UserVariables[string.Format("passenger_student_ticket_{0}", item.ItemNumber - 1)] = item.NumberStudentTicket;
                if (!string.IsNullOrEmpty(item.NumberISIC))
                    UserVariables[string.Format("passenger_isic_{0}", item.ItemNumber - 1)] = item.NumberISIC;
                // Always written, even when DiscountShortName is empty.
                UserVariables[string.Format("type_tariff_desc_{0}", item.ItemNumber - 1)] = item.DiscountShortName;
            }
            return true;
        }
        /// <summary>
        /// Matches by prefix, so "passenger_birthday" removes passenger_birthday_0,
        /// passenger_birthday_1 and so on for every index.
        /// </summary>
        private void ClearData()
        {
            var varsToRemove = new[] { "passenger_first_name", "passenger_last_name",
                                     "passenger_student_ticket", "passenger_birthday", "passenger_isic", "type_tariff_desc"};
            Variables.RemoveWhere(o => varsToRemove.Any(v => o.Name.StartsWith(v)));
        }
    }

    #region TripInfoItem class

    /// <summary>
    /// One trip from the search results, together with the passenger list that the passenger page
    /// fills in.
    /// </summary>
    public class TripInfoItem
    {
        public string TripId { get; set; }
        public string TripNumber { get; set; }
        public string StartCityName { get; set; }
        public string EndCityName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string BusModel { get; set; }
        public string CarrierName { get; set; }
        public string StationBeginName { get; set; }
        public string StationBeginAddress { get; set; }
        public decimal TotalCost { get; set; }
        public string FreeBusyPlaces { get; set; }
        public bool IsSelected { get; set; }
        public string BusInfo { get; set; }
        public string TripCostStr { get; set; }

        /// <summary>
        /// Joined with a single space; a null date or time leaves just the other part and the
        /// space.
        /// </summary>
        public string StartDateTime { get { return StartDate + @" " + StartTime; } }
        public string EndDateTime { get { return EndDate + @" " + EndTime; } }

        /// <summary>
        /// Builds "city,station (address)" but drops whichever of city and station already contains
        /// the other. The getter empties StationBeginName when it equals the city, so later reads
        /// see the empty name. Example: city Alpha, station Alpha, address Gate 3 gives "Alpha,
        /// (Gate 3)"; city Alpha, station Alpha North, no address gives "Alpha North". Both names
        /// must be non-null.
        /// </summary>
        public string StationBeginFull
        {
            get
            {
                if (StationBeginName.Equals(StartCityName))
                    StationBeginName = string.Empty;
                return (StationBeginName.Contains(StartCityName) ? @"" : StartCityName + @",") +
                    (StartCityName.Contains(StationBeginName) ? @"" : StationBeginName) + (string.IsNullOrEmpty(StationBeginAddress) ? @"" : @" (" + StationBeginAddress + @")");
            }
        }

        public List<PassengerInfoItem> PassengerInfoList = new List<PassengerInfoItem>();
        /// <summary>
        /// Sets fixed TripId and BusInfo strings; every other property keeps its default, null for
        /// strings and zero for TotalCost.
        /// </summary>
        public TripInfoItem()
        {
            TripId = @"TripId";
            BusInfo = @"BusInfo";
        }
        public TripInfoItem(System.Xml.XmlNode node)
        {
            TripId = DispatcherCommon.GetNodeValue(node, @"ID");
            TripNumber = DispatcherCommon.GetNodeValue(node, @"NUMBER");
            StartCityName = DispatcherCommon.GetNodeValue(node, @"START_CITY_NAME");
            EndCityName = DispatcherCommon.GetNodeValue(node, @"END_CITY_NAME");
            StartDate = DispatcherCommon.GetNodeValue(node, @"START_DATE");
            EndDate = DispatcherCommon.GetNodeValue(node, @"END_DATE");
            StartTime = DispatcherCommon.GetNodeValue(node, @"START_TIME");
            EndTime = DispatcherCommon.GetNodeValue(node, @"END_TIME");
            BusModel = DispatcherCommon.GetNodeValue(node, @"BUS_MODEL");
            CarrierName = DispatcherCommon.GetNodeValue(node, @"CARRIER_NAME");
            StationBeginName = DispatcherCommon.GetNodeValue(node, @"STATION_BEGIN_NAME");
            StationBeginAddress = DispatcherCommon.GetNodeValue(node, @"STATION_BEGIN_ADDRESS");
            // Commas become dots and the text is parsed with the invariant culture, so "12,50" and
            // "12.50" both give 12.50; non-numeric text makes decimal.Parse throw and the item is
            // not built.
            var strCost = DispatcherCommon.GetNodeValue(node, @"TOTAL_COST").Replace(@",", @".");
            TotalCost = decimal.Parse(strCost, System.Globalization.CultureInfo.InvariantCulture);
            FreeBusyPlaces = DispatcherCommon.GetNodeValue(node, @"FREE_BUSY_PLACES");

            // Each TARIFF child becomes one passenger in node order; the third node gets
            // ItemNumber 3 and its variables use suffix 2.
            var nl = node.SelectNodes(@"TARIFF");
            if (nl != null)
                for (int i = 0; i < nl.Count; i++)
                {
                    var item = new PassengerInfoItem(nl[i]) { ItemNumber = i + 1 };

                    // Prefixes are tested in order, so YSI must come before YS, which would also
                    // match it. Depending on the prefix, the discount text is a value the
                    // PassengerInfoItem constructor read from the node, a translated text, or
                    // empty.
                    if (item.ShortName.StartsWith(@"YB")) item.DiscountShortName = item.DateBirthday;
                    else if (item.ShortName.StartsWith(@"YLL")) item.DiscountShortName = item.DateBirthday;
                    else if (item.ShortName.StartsWith(@"YSI")) item.DiscountShortName = item.NumberISIC;
                    else if (item.ShortName.StartsWith(@"YS")) item.DiscountShortName = item.NumberStudentTicket;
                    else if (item.ShortName.StartsWith(@"YG")) item.DiscountShortName = ModuleContext.LanguageContext.Translate(1347);
                    else if (item.ShortName.StartsWith(@"YD")) item.DiscountShortName = ModuleContext.LanguageContext.Translate(1348);
                    else item.DiscountShortName = string.Empty;

                    PassengerInfoList.Add(item);
                }
        }
    }

    #endregion
}
