/*
 * Collects the route, travel date, ticket count and phone number for a trip search. Tapping a
 * station box first saves the form, then sends a GetStartStations or GetEndStations request
 * through RequisitesValidator. When that request completes, ValidationComplete parses the returned
 * station XML into per-language lists and opens the autocomplete keyboard on the box. Each text
 * change in a station box matches the typed name back to an entry and keeps it in fromCity or
 * toCity. Next checks the inputs, saves them and requests SearchTrips; on success the trip
 * selection page is loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dispatcher.AnimationKeyboards.AutoComplete;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using CalendarDateRange = System.Windows.Controls.CalendarDateRange;
using CalendarMode = System.Windows.Controls.CalendarMode;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Norrolio
{
	public partial class NorrolioEnterClass : Page
	{
		/// <summary>
		/// Departure entry, restored from Variables["CityFrom"] in FillData and set by FindFromCity
		/// to the matching entry, or to null when the text matches none; while it is null SaveData
		/// writes nothing for the departure station and NextClick does not search.
		/// </summary>
		private AutoCompleteEntry fromCity;
		private AutoCompleteEntry toCity;

		public NorrolioEnterClass()
		{
			InitializeComponent();
			RequisitesValidator.CloseKioskLock(null);
			FillData();
		}

		private void FillData()
		{
			ClientServiceContext.InvalidateLastService();
			// Variables keeps the whole entry so the box text can be restored on return to the
			// page, while UserVariables below receives only the entry ID.
			fromCity = Variables.ValueFor<AutoCompleteEntry>("CityFrom");
			toCity = Variables.ValueFor<AutoCompleteEntry>("CityTo");
			TbxFromCity.Text = fromCity != null ? fromCity.DisplayName : string.Empty;
			TbxCityTo.Text = toCity != null ? toCity.DisplayName : string.Empty;
		}
		
		/// <summary>
		/// Only fields that hold a value are written, so an empty date or phone leaves any earlier
		/// stored value in place; ticket_count is always written.
		/// </summary>
		private void SaveData()
		{
			if (fromCity != null)
			{
				UserVariables["start_station_id"] = fromCity.ID;
				Variables["CityFrom"] = fromCity;
			}

			if (toCity != null)
			{
				UserVariables["end_station_id", VariableType.Text] = toCity.ID;
				Variables["CityTo"] = toCity;
			}

			if (!string.IsNullOrEmpty(TbxSearchDate.Text))
			{
				UserVariables["departure_date"] = TbxSearchDate.Text;
			}

			UserVariables["ticket_count"] = TicketCount.Count;

			if (!string.IsNullOrEmpty(Phone.Text))
			{
				UserVariables["tel_number"] = Phone.Text;
			}
		}

		/// <summary>
		/// The culture names looked up here are the same keys that StartStations and EndStations
		/// always create.
		/// </summary>
		private void ShowAutoCompleteKeyboard(Interfaces.UI.Interfaces.ITextInput sender, IDictionary<string, List<AutoCompleteEntry>> list)
		{
			UIDispatcher.ShowAutoCompleteKeyboard(sender, 
												  list.SafeValue("uk-UA"),
												  list.SafeValue("ru-RU"),
												  list.SafeValue("en-US"));
		}

		/// <summary>
		/// Two blackout ranges leave only today through today+39 selectable: if today is day 0, day
		/// -1 and earlier are blocked, and day 40 is the first blocked day after.
		/// </summary>
		private void ShowAnimDatePicker(Interfaces.UI.Interfaces.ITextInput sender)
		{
			var calendarDateRanges = new List<CalendarDateRange>
				{
					new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-1)),
					new CalendarDateRange(DateTime.Today.AddDays(40), DateTime.MaxValue)
				};
			UIDispatcher.ShowDatePicker(sender, new System.Collections.ObjectModel.ReadOnlyCollection<CalendarDateRange>(
																	calendarDateRanges),
																	 CalendarMode.Month);
		}

		/// <summary>
		/// Compares the typed text, ignoring case, against names in all three languages, so a name
		/// in any language resolves to its Id; the first match wins, and with no match fromCity
		/// is cleared. StartStations reparses the XML on each call.
		/// </summary>
		private void FindFromCity()
		{
			if (StartStations == null)
				return;
			fromCity = null;
			foreach (var item in StartStations)
			{
				foreach (var stationItem in item.Value)
				{
					if (string.Equals(stationItem.DisplayName, TbxFromCity.Text, StringComparison.InvariantCultureIgnoreCase))
					{
						fromCity = stationItem;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same matching as FindFromCity, over the arrival list, setting or clearing toCity.
		/// </summary>
		private void FindCityTo()
		{
			if (EndStations == null)
				return;
			toCity = null;
			foreach (var item in EndStations)
			{
				foreach (var stationItem in item.Value)
				{
					if (string.Equals(stationItem.DisplayName, TbxCityTo.Text, StringComparison.InvariantCultureIgnoreCase))
					{
						toCity = stationItem;
						return;
					}
				}
			}
		}

		#region EventHandlers

		private void TbxDateFromPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ShowAnimDatePicker(sender as Interfaces.UI.Interfaces.ITextInput);
		}

		/// <summary>
		/// Fields are checked in order and the first incomplete one stops the search; ticket count
		/// is not checked. SaveData runs first so the SearchTrips request sees the current values.
		/// </summary>
		private void NextClick(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!TbxSearchDate.CheckIsComplete())
				return;
			if (!TbxFromCity.CheckIsComplete())
				return;
			if (fromCity == null)
				return;
			if (!TbxCityTo.CheckIsComplete())
				return;
			if (toCity == null)
				return;
			if (!Phone.CheckIsComplete())
				return;
			SaveData();

			RequisitesValidator.BeginValidate(new ValidationParam
			                                  	{
			                                  		RequestType = "SearchTrips",
			                                  	});
		}

		/// <summary>
		/// The station list is requested in the current UI culture; the result is handled in
		/// ValidationComplete, ValidationFailed or ValidationError.
		/// </summary>
		private void CityFromMouseUp(object sender, MouseButtonEventArgs e)
		{
			SaveData();
			RequisitesValidator.BeginValidate(new ValidationParam
			                                  	{
			                                  		RequestType = "GetStartStations",
			                                  		CurrentLanguage = LanguageContext.Culture.Name
			                                  	});
		}

		/// <summary>
		/// With no departure text, a message is shown and no arrival list is requested; otherwise
		/// the form, including any start_station_id, is saved before GetEndStations.
		/// </summary>
		private void CityToMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (string.IsNullOrEmpty(TbxFromCity.Text))
			{
				UIDispatcher.ShowMessageBox("MessageBoxChoise", 1438, null, 10, true);
				return;
			}
			SaveData();
			RequisitesValidator.BeginValidate(new ValidationParam
			                                  	{
			                                  		RequestType = "GetEndStations",
			                                  		CurrentLanguage = LanguageContext.Culture.Name
			                                  	});
		}

		/// <summary>
		/// This also fires when the autocomplete keyboard fills the box, so a picked name is
		/// matched back to its entry.
		/// </summary>
		private void TbxFromCityTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs textChangedEventArgs)
		{
			FindFromCity();
		}

		private void TbxCityToTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs textChangedEventArgs)
		{
			FindCityTo();
		}

		#endregion

		/// <summary>
		/// For station requests, the message returned with the result is shown when present, and
		/// the fixed message 1437 otherwise; other request types fall back to the base page.
		/// </summary>
		protected override void ValidationFailed(ValidationParam parameters)
		{
			switch (parameters.RequestType)
			{
				case "GetStartStations":
				case "GetEndStations":
					{
						if (!string.IsNullOrEmpty(CurrentValidationResult.Message))
							UIDispatcher.ShowTextMessageBox(CurrentValidationResult.Message, 10, true, false);
						else
							UIDispatcher.ShowTextMessageBox(1437, 10);
						break;
					}
				default:
					base.ValidationFailed(parameters);
					break;
			}
		}

		/// <summary>
		/// Station requests show the same fixed message as a failure with no text; every other
		/// request gets the generic validation message.
		/// </summary>
		protected override void ValidationError(ValidationParam parameters)
		{
			if (parameters.RequestType == "GetStartStations" || parameters.RequestType == "GetEndStations")
			{
				UIDispatcher.ShowTextMessageBox(1437, 10);
			}
			else
				UIDispatcher.ShowValidationFailedMessage();
		}

		/// <summary>
		/// Rebuilt from start_stations_xml on every access. Each child of the root gives up to
		/// three entries sharing one Id, one per language with a non-empty name; for example, a
		/// child with only NameRu set adds to ru-RU alone. Because of this, the language lists can
		/// differ in length.
		/// </summary>
		private IDictionary<string, List<AutoCompleteEntry>> StartStations
		{
			get
			{
				var cityXml = Variables.ValueFor<string>("start_stations_xml");
				var dict = new Dictionary<string, List<AutoCompleteEntry>>
				           	{
				           		{"uk-UA", new List<AutoCompleteEntry>()},
				           		{"ru-RU", new List<AutoCompleteEntry>()},
				           		{"en-US", new List<AutoCompleteEntry>()},
				           	};
				var doc = new System.Xml.XmlDocument();
				// With no resolver, external resources referenced by the XML are not fetched.
				doc.XmlResolver = null;
				doc.LoadXml(cityXml);
				for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
				{
					var cell = doc.DocumentElement.ChildNodes[i];

					var id = cell.GetNodeValue("Id");
					var cityRu = cell.GetNodeValue("NameRu");
					var cityEn = cell.GetNodeValue("NameEn");
					var cityUk = cell.GetNodeValue("NameUa");
					if (!string.IsNullOrEmpty(cityRu))
					{
						dict["ru-RU"].Add(new AutoCompleteEntry(id, cityRu, cityRu));
					}
					if (!string.IsNullOrEmpty(cityUk))
					{
						dict["uk-UA"].Add(new AutoCompleteEntry(id, cityUk, cityUk));
					}
					if (!string.IsNullOrEmpty(cityEn))
					{
						dict["en-US"].Add(new AutoCompleteEntry(id, cityEn, cityEn));
					}
				}
				return dict;
			}
		}

		/// <summary>
		/// Same parsing as StartStations, read from end_stations_xml.
		/// </summary>
		private Dictionary<string, List<AutoCompleteEntry>> EndStations
		{
			get
			{
				var cityXml = Variables.ValueFor<string>("end_stations_xml");
				var dict = new Dictionary<string, List<AutoCompleteEntry>>
				           	{
				           		{"uk-UA", new List<AutoCompleteEntry>()},
				           		{"ru-RU", new List<AutoCompleteEntry>()},
				           		{"en-US", new List<AutoCompleteEntry>()},
				           	};
				var doc = new System.Xml.XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(cityXml);
				for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
				{
					var cell = doc.DocumentElement.ChildNodes[i];

					var id = cell.GetNodeValue("Id");
					var cityRu = cell.GetNodeValue("NameRu");
					var cityEn = cell.GetNodeValue("NameEn");
					var cityUk = cell.GetNodeValue("NameUa");
					if (!string.IsNullOrEmpty(cityRu))
					{
						dict["ru-RU"].Add(new AutoCompleteEntry(id, cityRu, cityRu));
					}
					if (!string.IsNullOrEmpty(cityUk))
					{
						dict["uk-UA"].Add(new AutoCompleteEntry(id, cityUk, cityUk));
					}
					if (!string.IsNullOrEmpty(cityEn))
					{
						dict["en-US"].Add(new AutoCompleteEntry(id, cityEn, cityEn));
					}
				}
				return dict;
			}
		}

		/// <summary>
		/// Station requests open the keyboard on the matching box; any other completed request,
		/// which here is SearchTrips, moves on to trip selection.
		/// </summary>
		protected override void ValidationComplete(ValidationParam parameters)
		{
			if (parameters.RequestType == "GetStartStations")
			{
				ShowAutoCompleteKeyboard(TbxFromCity, StartStations);
			}
			else if (parameters.RequestType == "GetEndStations")
			{
				ShowAutoCompleteKeyboard(TbxCityTo, EndStations);
			}
			else
				UIDispatcher.LoadPage("Norrolio/NorrolioSelectTrip", false, false);
		}
	}
}
