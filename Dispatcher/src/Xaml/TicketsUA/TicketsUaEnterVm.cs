/*
 * Holds the departure station, arrival station and travel date for the entry page. Station lists
 * for English, Russian and Ukrainian are built once in the constructor from a translated route
 * string, and a name in any of those languages resolves to an entry. Setting a display name looks
 * the station up, stores the entry and writes its ID to a user variable. DataValid is true only
 * when both stations and a date are set, and each setter raises it so bound controls re-evaluate.
 */
using System;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls;
using System.Collections.Generic;
using Dispatcher.AnimationKeyboards.AutoComplete;

namespace Dispatcher.Xaml.TicketsUA
{
	#region Using Directives

	#endregion

	internal class TicketsUaEnterVm : PageVM
	{
        /// <summary>
        /// Keyed by culture name and filled only in the constructor, so lookups search all three
        /// languages.
        /// </summary>
        private readonly Dictionary<string, AutoCompleteEntry[]> routeDictionary = new Dictionary<string, AutoCompleteEntry[]>();
        private AutoCompleteEntry stationFrom;
        private AutoCompleteEntry stationTo;
        private string dispatchDateDisplay;

        public TicketsUaEnterVm()
        {
            var en = GetRoutes("en-US");
            var ru = GetRoutes("ru-RU");
            var ua = GetRoutes("uk-UA");

            routeDictionary.Add("en-US", en);
            routeDictionary.Add("ru-RU", ru);
            routeDictionary.Add("uk-UA", ua);
        }

        public AutoCompleteEntry[] EnRoutes
        {
            get
            {
                // Returns null only if the key is absent, which the constructor's three Add calls
                // rule out.
                return routeDictionary.ContainsKey("en-US") ? routeDictionary["en-US"] : null;
            }
        }

        public AutoCompleteEntry[] RuRoutes
        {
            get
            {
                return routeDictionary.ContainsKey("ru-RU") ? routeDictionary["ru-RU"] : null;
            }
        }

        public AutoCompleteEntry[] UaRoutes
        {
            get
            {
                return routeDictionary.ContainsKey("uk-UA") ? routeDictionary["uk-UA"] : null;
            }
        }

        public AutoCompleteEntry StationFrom
        {
            get
            {
                return stationFrom;
            }
            set
            {
                stationFrom = value;
                NotifyPropertyChanged("StationFrom");
                NotifyPropertyChanged("DataValid");
            }
        }

        public AutoCompleteEntry StationTo
        {
            get
            {
                return stationTo;
            }
            set
            {
                stationTo = value;
                NotifyPropertyChanged("StationTo");
                NotifyPropertyChanged("DataValid");
            }
        }

        public string StationFromDisplay
        {
            get
            {
                return StationFrom != null ? StationFrom.DisplayName : string.Empty;
            }
            set
            {
                // A name that matches no entry clears StationFrom but leaves any earlier
                // station_from value in place.
                var station = GetStationByName(value);
                StationFrom = station;
                if(station != null)
                UserVariables["station_from"] = station.ID;
            }
        }

        public string StationToDisplay
        {
            get
            {
                return StationTo != null ? StationTo.DisplayName : string.Empty;
            }
            set 
            {
                var station = GetStationByName(value);
                StationTo = station;
                if (station != null)
                    UserVariables["station_to"] = station.ID;
                NotifyPropertyChanged("DataValid");
            }
        }

        public string DispatchDateDisplay
        {
            get
            {
                return dispatchDateDisplay;
            }
            set
            {
                // Only a changed value is written to dispatch_date and announced.
                if (dispatchDateDisplay != value)
                {
                    UserVariables["dispatch_date"] = value;
                    dispatchDateDisplay = value;
                    NotifyPropertyChanged("DispatchDateDisplay");
                    NotifyPropertyChanged("DataValid");
                }
            }
        }

		public bool DataValid
		{
			get
			{
				return StationTo != null && StationFrom != null && !string.IsNullOrEmpty(DispatchDateDisplay);
			}
		}

        private AutoCompleteEntry GetStationByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Entries from all languages are searched and the first match found wins; the
            // comparison ignores case.
            return routeDictionary.SelectMany(route => route.Value).FirstOrDefault((item) => item.DisplayName.ToLower().Equals(name.ToLower(), StringComparison.CurrentCultureIgnoreCase));
        }

        private AutoCompleteEntry[] GetRoutes(string cultureName)
        {
            // The translation with key 1264 in the given culture is a semicolon-separated list of
            // id|name pairs.
            var langVal = ModuleContext.LanguageContext.Translate(1264, cultureName);
            var allStations = langVal.Split(';');
            var result = new List<AutoCompleteEntry>();
            foreach (var station in allStations)
            {
                var parts = station.Split(new []{"|"}, StringSplitOptions.RemoveEmptyEntries);
                // Only well-formed pairs are kept. In "7|Alpha;|Beta;a|b|c", "7|Alpha" gives ID 7
                // and name Alpha. "|Beta" loses its empty part and leaves one piece, and "a|b|c"
                // has three pieces, so both are skipped.
                if (parts.Length == 2)
                {
                    var id = parts[0];
                    var name = parts[1];
                    var route = new AutoCompleteEntry(id, name, new[]{name});
                    result.Add(route);
                }
            }
            return result.ToArray();
        }
	}
}
