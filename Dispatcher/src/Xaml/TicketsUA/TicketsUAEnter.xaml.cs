/*
 * Code-behind for the entry page where the stations and the travel date are chosen. Tapping a
 * station box opens the autocomplete keyboard fed with all three route lists, and tapping the date
 * box opens a date picker. A successful validation moves on to train selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dispatcher.Helpers;
using Dispatcher.Controls;
using Interfaces.UI.Interfaces;
using CalendarDateRange = System.Windows.Controls.CalendarDateRange;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.TicketsUA
{
	public partial class TicketsUAEnterClass : Page
	{
		private TicketsUaEnterVm viewmodel;

		public TicketsUAEnterClass()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Kept in a field because the keyboard handler needs its route lists.
			DataContext = viewmodel = VariableCachedData.ModelFor<TicketsUaEnterVm>();
		}

		public override void ValidationChanged(ValidationResult result)
		{
			switch (result.Status)
			{
				case ValidationStatus.ServiceException:
				case ValidationStatus.ValidationException:
					UIDispatcher.ShowValidationFailedMessage();
					break;
				case ValidationStatus.Completed:
					UIDispatcher.LoadPage("TicketsUA/TrainSelect", false);
					break;
			}
		}

		private void ShowAutoCompleteKeyboard(ITextInput sender)
		{
			UIDispatcher.ShowAutoCompleteKeyboard(sender, viewmodel.UaRoutes, viewmodel.RuRoutes, viewmodel.EnRoutes);
		}


		private void ShowAnimDatePicker(ITextInput sender)
		{
			// Only today through today plus 44 days stay selectable: the first range blocks
			// everything before today, and the second blocks day 45 onward.
			var blackoutDates = new[]
				{
					new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-1)),
					new CalendarDateRange(DateTime.Today.AddDays(45), DateTime.MaxValue)
				};
			UIDispatcher.ShowDatePicker(sender, new ReadOnlyCollection<CalendarDateRange>(blackoutDates));
		}

		private void ShowAutoCompleteKeyboard(object sender, MouseButtonEventArgs e)
		{
			ShowAutoCompleteKeyboard(sender as ITextInput);
		}

		private void TbxDatePreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ShowAnimDatePicker(sender as ITextInput);
		}
	}
}
