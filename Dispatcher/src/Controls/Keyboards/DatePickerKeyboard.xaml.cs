/*
 * Calendar shown for a date input: the chosen date goes into the input as a short date of the
 * current culture and the calendar hides. The "BlackOutDates" parameter lists the ranges that
 * cannot be chosen and "CalendarMode" the calendar's view (month, year, decade).
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Interfaces.UI.Interfaces;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Keyboards
{
	public partial class DatePickerKeyboard
	{
		public DatePickerKeyboard()
		{
			InitializeComponent();
		}

		public override void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			// Detached first, so that clearing the old choice writes nothing into an input.
			AttachedControl = null;
			Calendar.SelectedDate = null;
			Calendar.BlackoutDates.Clear();
			var blackOutDates = parameters.SafeValue("BlackOutDates") as IEnumerable<CalendarDateRange>;
			if (blackOutDates != null)
			{
				foreach (var range in blackOutDates)
					Calendar.BlackoutDates.Add(range);
			}
			var mode = parameters.SafeValue("CalendarMode");
			Calendar.DisplayMode = mode is CalendarMode ? (CalendarMode)mode : CalendarMode.Month;
			base.ShowKeyboard(attachedControl, parameters);
		}

		private void CalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (AttachedControl == null || Calendar.SelectedDate == null)
				return;
			AttachedControl.Text = Calendar.SelectedDate.Value.ToShortDateString();
			// The calendar keeps the mouse after a choice; releasing it lets the next tap through.
			Mouse.Capture(null);
			HideControl();
		}
	}
}
