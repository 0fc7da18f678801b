/*
 * Drives the event-ticket selection page: the view model comes from a variable cache or is built
 * by parsing the events_xml variable into days and their sessions, radio-button checks update the
 * chosen day or session, and Next copies the ticket count and the chosen session's XML attributes
 * into user variables before starting a ReserveTickets validation. Success opens phone entry with
 * a command that later loads the summary page; error or failure closes the kiosk lock again and
 * shows the failure message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using System.Xml.Linq;
using System.Globalization;
using Utilities.ExtensionHelpers;
using log4net;
using Dispatcher.Controls.Commands;
using System.Windows.Input;
using Garvifen.Common.BusinessObjects.Entertainments;
using Garvifen.Common.BusinessObjects.Validation;
using Garvifen.Common.BusinessObjects;

 namespace Dispatcher.Xaml.BratavexTickets
 {
   public partial class TicketSelectClass : Dispatcher.Controls.Page {

		/// <summary>
		/// The same object as DataContext, set once in InitData; the Checked handler and NextClick
		/// read and write the selection through it.
		/// </summary>
		private TicketSelectVM vm;

#region  Ctor

		public TicketSelectClass()
		{
			InitializeComponent();
            RequisitesValidator.CloseKioskLock();
			this.InitData();
			// Checked is a routed event, so this one handler on the page receives it from every
			// toggle button inside, including the radio buttons generated for days and sessions.
			this.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnDaySelected));
		}

private void OnDaySelected(object sender, RoutedEventArgs routedEventArgs)
{
	// A RadioButton bound to a day or a session was checked
	RadioButton radioButton = routedEventArgs.OriginalSource as RadioButton;
	// Other toggle buttons, and radio buttons bound to anything but a Day or a Seance, are
	// ignored.
	if (radioButton != null)
	{
		if (radioButton.DataContext is Day)
		{
			vm.SelectedDay = radioButton.DataContext as Day;
			if (vm.SelectedSeance != null && !vm.SelectedDay.Sessions.Contains(vm.SelectedSeance))
				vm.SelectedSeance = null;
        }
		else if (radioButton.DataContext is Seance)
		{
			vm.SelectedSeance = radioButton.DataContext as Seance;
		}
	}
}


		private void InitData()
        {
            // CreateVM is passed as a factory, so the XML is parsed only when ModelFor invokes it.
            DataContext = vm = Controls.VariableCachedData.ModelFor<TicketSelectVM>(CreateVM);
		}

		private TicketSelectVM CreateVM()
		{
			var result = new TicketSelectVM();
			// Any exception, such as a missing variable, malformed XML or a bad date, is logged
			// and the view model is still returned, with Days left null.
			try
			{
				string xmls = Variables.ValueFor<string>("events_xml");
                XElement root = XDocument.Parse(xmls).Element("Data");
                if (root != null)
                {
                    result.Days = root.Elements("Event")
                                      .Select(node =>
                                       {
                                           return GetItem(node);
                                       })
                                      .ToList();
                }
			}
			catch (Exception ex) { Logger.Error(ex.Message, ex); }
			return result;
		}

		public Day GetItem(XElement node)
		{
            Day day = new Day();
            XAttribute eventDate = node.Attribute("event_date");
            // The date must match dd.MM.yyyy exactly; ParseExact throws otherwise, which aborts
            // the whole day list in CreateVM.
            if (eventDate != null)
            {
                day.Date = DateTime.ParseExact(eventDate.Value,
                "dd.MM.yyyy",
                CultureInfo.InvariantCulture);
                day.DayDesc = eventDate.Value;
            }
            // day_desc wins when present; otherwise a parsed date is shown through its
            // current-culture ToString, which replaces the text set above.
            XAttribute dayDesc = node.Attribute("day_desc");
            if (dayDesc != null)
            {
                day.DayDesc = dayDesc.Value;
            }
            else if (day.Date.HasValue)
                day.DayDesc = day.Date.ToString();


            foreach (var session in node.Elements("Seance"))
            {
                var tm = session.Element("Time").ToNullableDateTimeValue("HH:mm");
                Seance s = new Seance()
                {
                    EventID = session.Attribute("event_id").ToStringValue(),
                    Desc = session.Element("Desc").ToStringValue(),
                    HallName = session.Element("HallName").ToStringValue(),
                    TicketsAvail = session.Element("TicketsAvail").ToNullableDecimalValue(),
                    Price = session.Element("Price").ToDecimalValue()
                };
                if (tm.HasValue)
                {
                    // Hour and minute are moved onto the event day with seconds zeroed, so a Time
                    // of 18:30 becomes that day at 18:30:00; without a day date the parsed time is
                    // kept as is.
                    if (day.Date.HasValue)
                    {
                        var dt = day.Date.Value;
                        s.Time = new DateTime(dt.Year, dt.Month, dt.Day, tm.Value.Hour, tm.Value.Minute, 00);
                    }
                    else
                    {
                        s.Time = tm.Value;
                    }
                }
                // Every attribute, event_id included, is copied; well-formed XML has no duplicate
                // attribute names, so Add meets no repeated key here.
                foreach (var xattr in session.Attributes())
                {
                    s.Atributes.Add(xattr.Name.LocalName, xattr.Value);
                }
                day.Sessions.Add(s);
            }
            
            return day;
		}
        /// <summary>
        /// Requires a selected session, the condition CanGoNext exposes; seats_count is written
        /// first, so a session attribute with that name would overwrite it.
        /// </summary>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            UserVariables["seats_count"] = vm.TicketsCount;
            foreach (var keyValuePair in vm.SelectedSeance.Atributes)
            {
                UserVariables[keyValuePair.Key] = keyValuePair.Value;
            }
            RequisitesValidator.BeginValidate(new ValidationParam() { RequestType = "ReserveTickets" });
        }
        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("BratavexTickets/Enter", false);
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            UIDispatcher.LoadPhoneEnterPage(new RelayCommand((o) =>
            {
                UIDispatcher.LoadPage("BratavexTickets/Summary", false);
            }));
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            RequisitesValidator.CloseKioskLock();
            UIDispatcher.ShowValidationFailedMessage();
        }

        protected override void ValidationFailed(ValidationParam parameters)
        {
            RequisitesValidator.CloseKioskLock();
            UIDispatcher.ShowValidationFailedMessage();
        }
#endregion

	}
// END CLASS DEFINITION TicketSelect

}
