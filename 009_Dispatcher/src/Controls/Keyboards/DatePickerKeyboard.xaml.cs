/*
 * Calendar shown for a date input: the chosen date goes into the input as a short date of the
 * current culture and the calendar hides. The "BlackOutDates" parameter lists the ranges that
 * cannot be chosen and "CalendarMode" the calendar's view (month, year, decade).
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Interfaces.UI.Interfaces;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Keyboards
{
	public partial class DatePickerKeyboard : UserControl, IAnimatableKeyboard
	{
		private IBaseInput attachedControl;

		public DatePickerKeyboard()
		{
			InitializeComponent();
		}

		public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			this.attachedControl = null;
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
			this.attachedControl = attachedControl;
			Visibility = Visibility.Visible;
		}

		public void HideControl()
		{
			Visibility = Visibility.Collapsed;
			attachedControl = null;
		}

		private void CalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (attachedControl == null || Calendar.SelectedDate == null)
				return;
			attachedControl.Text = Calendar.SelectedDate.Value.ToShortDateString();
			// The calendar keeps the mouse after a choice; releasing it lets the next tap through.
			Mouse.Capture(null);
			HideControl();
		}

		private void HideClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}
	}
}
