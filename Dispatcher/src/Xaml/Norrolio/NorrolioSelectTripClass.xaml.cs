/*
 * Lists the trips parsed from trip_list_xml and books the one the customer checks. The list comes
 * through VariableCachedData and has a ListChanged handler, so checking a trip re-evaluates
 * whether Next is enabled. Next stores trip_id and requests TicketsBooking; any completed request
 * loads the validation info page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.Norrolio
{
	public partial class NorrolioSelectTripClass : Page
	{
		private BindingList<NorrolioDataItem> tripInfoList;

		public NorrolioSelectTripClass()
		{
			InitializeComponent();
			LoadData();
		}

		public BindingList<NorrolioDataItem> TripInfoList
		{
			get { return tripInfoList; }
			set
			{
				if (tripInfoList != value)
				{
					tripInfoList = value;
					NotifyPropertyChanged("TripInfoList");
				}
			}
		}

		private void LoadData()
		{
			// ParseTripList is supplied to the cache. Raising list-change events is turned on so
			// that changes to item checks reach NorrolioListChanged.
			var Collection = VariableCachedData.ModelFor(ParseTripList);
			Collection.RaiseListChangedEvents = true;
			Collection.ListChanged += NorrolioListChanged;
			TripInfoList = Collection;
		}

		/// <summary>
		/// Each child element of the root becomes one NorrolioDataItem. A parse error is logged and
		/// the items added before it are kept, so the list may be partial or empty.
		/// </summary>
		private BindingList<NorrolioDataItem> ParseTripList()
		{
			var dataItemsCollection = VariableCachedData.ModelFor<BindingList<NorrolioDataItem>>();
			var parseStr = Variables.ValueFor<string>("trip_list_xml");

			Logger.Debug(parseStr);
			try
			{
				var elements = XElement.Parse(parseStr).Elements();
				foreach (var cell in elements)
				{
					var item = new NorrolioDataItem(cell);
					dataItemsCollection.Add(item);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				Logger.Debug(ex.StackTrace);
			}

			return dataItemsCollection;
		}

		private void NorrolioListChanged(object sender, ListChangedEventArgs e)
		{
			// Next is enabled only while at least one trip is checked.
			NextButtonEnabled = TripInfoList != null &&
			                    TripInfoList.Any(o => o.IsChecked);
		}

		private void NextClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only the first checked trip is booked; with none checked, the click does nothing.
			var checkedItem = TripInfoList.FirstOrDefault(o => o.IsChecked);
			if (checkedItem != null)
			{
				UserVariables["trip_id"] = checkedItem.ID;
				RequisitesValidator.BeginValidate(new ValidationParam
				                                  	{
				                                  		RequestType = "TicketsBooking",
				                                  		OverrideServiceState = true
				                                  	});
			}
		}

		protected override void ValidationComplete(ValidationParam parameters)
		{
			UIDispatcher.LoadPage("Norrolio/NorrolioValidationInfo", false, false);
		}
	}
}
