/*
 * Collects departure city, travel date, ticket count, destination and phone, then runs a
 * "SearchTrips" validation and opens the trip list page. Station lists are fetched on demand:
 * tapping a city box starts a "GetStartStations" or "GetEndStations" request. On completion,
 * GetStations parses the serialized list held in the page variables and shows it in an
 * autocomplete keyboard. Before every request, SaveData turns the typed city names back into
 * station IDs and writes them, with the ticket count, to user variables. The three validation
 * overrides branch on the request type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Dispatcher.AnimationKeyboards.AutoComplete;
using Dispatcher.Helpers;
using Interfaces.UI.Interfaces;
using Garvifen.Common.BusinessObjects.Tickets.Transport;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.DrareLin {
    public partial class DrarelinEnterClass {
        #region Constructor

        public DrarelinEnterClass() {
            InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
        }
        #endregion
        #region Methods

        /// <summary>
        /// A city whose text matches no loaded station leaves its earlier ID variable unchanged
        /// rather than clearing it.
        /// </summary>
        private void SaveData() {
            var startStationItem = CityFrom;
            var endStationItem = CityTo;

            if (startStationItem != null) {
                UserVariables["start_city_id"] = startStationItem.ID;

            }

            if (endStationItem != null) {
                UserVariables["end_city_id"] = endStationItem.ID;
            }

            UserVariables["ticket_count"] = TicketCount.Count;
        }

        /// <summary>
        /// Compares the typed text case-insensitively with display names in all three languages and
        /// returns the first match, or null when nothing matches; an empty station variable yields
        /// empty lists and so null.
        /// </summary>
        private AutoCompleteEntry CityFrom {
            get {
                var stations = StartStations;
                return stations?.SelectMany(route => route.Value).FirstOrDefault(item => String.Equals(item.DisplayName, TbxFromCity.Text, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        AutoCompleteEntry CityTo {
            get {
                var stations = EndStations;
                return stations?.SelectMany(route => route.Value).FirstOrDefault(item => String.Equals(item.DisplayName, TbxToCity.Text, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// The stored string is deserialized again on every read, so each access to CityFrom or to
        /// the keyboard lists parses it afresh.
        /// </summary>
        private Dictionary<string, List<AutoCompleteEntry>> StartStations {
            get {
                return GetStations(Variables.ValueFor<string>("ticket_start_stations"));
            }
        }

        private Dictionary<string, List<AutoCompleteEntry>> EndStations {
            get {
                return GetStations(Variables.ValueFor<string>("ticket_end_stations"));
            }
        }

        /// <summary>
        /// Always returns all three culture keys, possibly with empty lists, so callers can index
        /// them directly. A station is added to a language list only when its name in that language
        /// is non-empty; for example, a station with NameRu and NameEn but no NameUa appears under
        /// "ru-RU" and "en-US" with the same Id.
        /// </summary>
        private static Dictionary<string, List<AutoCompleteEntry>> GetStations(string stationsData) {
            var result = new Dictionary<string, List<AutoCompleteEntry>>
                         {
                             {"uk-UA", new List<AutoCompleteEntry>()},
                             {"ru-RU", new List<AutoCompleteEntry>()},
                             {"en-US", new List<AutoCompleteEntry>()}
                         };

            if (String.IsNullOrEmpty(stationsData)) {
                return result;
            }

            var serializer = new Garvifen.Common.BusinessObjects.Archiver.Serializer<List<Station>>();
            // The string is converted to UTF-8 bytes because the serializer takes a byte array.
            var stations = serializer.ExtractObject(System.Text.Encoding.UTF8.GetBytes(stationsData));

            foreach (var item in stations) {
                if (!String.IsNullOrEmpty(item.NameRu)) {
                    result["ru-RU"].Add(new AutoCompleteEntry(item.Id, item.NameRu, new[] { item.NameRu }));
                }
                if (!String.IsNullOrEmpty(item.NameUa)) {
                    result["uk-UA"].Add(new AutoCompleteEntry(item.Id, item.NameUa, new[] { item.NameUa }));
                }
                if (!String.IsNullOrEmpty(item.NameEn)) {
                    result["en-US"].Add(new AutoCompleteEntry(item.Id, item.NameEn, new[] { item.NameEn }));
                }
            }

            return result;
        }

        /// <summary>
        /// The lists are passed in a fixed order: Ukrainian, Russian, then English.
        /// </summary>
        private void ShowAutoCompleteKeyboard(ITextInput sender, Dictionary<string, List<AutoCompleteEntry>> list) {
            UIDispatcher.ShowAutoCompleteKeyboard(sender,
                                                  (list.ContainsKey("uk-UA") ? list["uk-UA"] : null),
                                                  (list.ContainsKey("ru-RU") ? list["ru-RU"] : null),
                                                  (list.ContainsKey("en-US") ? list["en-US"] : null));
        }

        /// <summary>
        /// Blocks every date before today and every date from today plus 40 days onward, so with
        /// today as day 0, days 0 through 39 can be selected.
        /// </summary>
        private static void ShowDatePicker(ITextInput sender) {
            var dates = new List<CalendarDateRange>
                        {
                            new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-1)),
                            new CalendarDateRange(DateTime.Today.AddDays(40), DateTime.MaxValue)
                        };

            UIDispatcher.ShowDatePicker(sender, new System.Collections.ObjectModel.ReadOnlyCollection<CalendarDateRange>(dates), CalendarMode.Month);
        }

        #endregion

        #region Event Handlers

        private void TbxDateFromPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            ShowDatePicker(sender as ITextInput);
        }

        /// <summary>
        /// Each guard stops at the first incomplete field; the ticket count is not checked here.
        /// </summary>
        private void NextClick(object sender, RoutedEventArgs e) {
            if (!TbxSearchDate.CheckIsComplete()) {
                return;
            }

            if (!TbxFromCity.CheckIsComplete()) {
                return;
            }

            if (!TbxToCity.CheckIsComplete()) {
                return;
            }

            if (!Phone.CheckIsComplete()) {
                return;
            }

            SaveData();

            RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "SearchTrips" });
        }

        #endregion

        /// <summary>
        /// Writes the current entries to user variables before switching pages.
        /// </summary>
        private void FindSaleClick(object sender, RoutedEventArgs e) {
            SaveData();
            UIDispatcher.LoadPage("Drarelin/FindSale", isBackProcess: false);
        }

        /// <summary>
        /// For station requests, a server message is shown and stays open until closed; if there is
        /// no message, a fixed message is shown with a timeout of 10.
        /// </summary>
        protected override void ValidationFailed(ValidationParam parameters) {
            switch (parameters.RequestType) {
                case "GetStartStations":
                case "GetEndStations":
                    if (!string.IsNullOrEmpty(CurrentValidationResult.Message)) {
                        UIDispatcher.ShowTextMessageBox(CurrentValidationResult.Message, 10, returnToDefaultPage: false);
                    } else {
                        UIDispatcher.ShowTextMessageBox(1437, 10);
                    }
                    break;
                default:
                    base.ValidationFailed(parameters);
                    break;
            }
        }

        /// <summary>
        /// A station request error always shows the same fixed message; every other request type
        /// goes to the base handling.
        /// </summary>
        protected override void ValidationError(ValidationParam parameters) {
            switch (parameters.RequestType) {
                case "GetStartStations":
                case "GetEndStations":
                    UIDispatcher.ShowTextMessageBox(1437, 10);
                    break;
                default:
                    base.ValidationError(parameters);
                    break;
            }
        }


        /// <summary>
        /// Any request other than the two station look-ups, which here means "SearchTrips", leads
        /// to the trip list page.
        /// </summary>
        protected override void ValidationComplete(ValidationParam parameters) {
            switch (parameters.RequestType) {
                case "GetStartStations":
                    ShowAutoCompleteKeyboard(TbxFromCity, StartStations);
                    break;
                case "GetEndStations":
                    ShowAutoCompleteKeyboard(TbxToCity, EndStations);
                    break;
                default:
                    UIDispatcher.LoadPage("Drarelin/DrarelinSelectTrip", isBackProcess: false);
                    break;
            }
        }

        private void TbxFromCity_MouseUp(object sender, MouseButtonEventArgs e) {
            SaveData();
            // The current UI culture name is sent with the request.
            RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "GetStartStations", CurrentLanguage = LanguageContext.Culture.Name });
        }

        private void TbxToCity_MouseUp(object sender, MouseButtonEventArgs e) {
            // The destination look-up requires the departure city and the date first; each missing
            // field shows its own message and stops the request.
            if (String.IsNullOrEmpty(TbxFromCity.Text)) {
                UIDispatcher.ShowMessageBox("MessageBoxChoise", 1438, null, 10);
                return;
            }

            if (String.IsNullOrEmpty(TbxSearchDate.Text)) {
                UIDispatcher.ShowMessageBox("MessageBoxChoise", 1267, null, 10);
                return;
            }

            SaveData();
            RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "GetEndStations", CurrentLanguage = LanguageContext.Culture.Name });
        }
    }
}
