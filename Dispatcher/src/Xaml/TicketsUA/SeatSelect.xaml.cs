/*
 * Car and seat choice for the chosen train ("TicketsUA/SeatSelect"): the car class, the car, the
 * number of seats and of lower places, a seat range, bedding and the phone, all kept in
 * TrainTypeSelectVM, which mirrors them into user variables. Next validates the order; the
 * validation page of the service (the summary) follows.
 */
using System;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.TicketsUA
{
	public partial class TicketsUASeatSelectClass : Page
	{
		public TicketsUASeatSelectClass()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			DataContext = VariableCachedData.ModelFor<TrainTypeSelectVM>();
		}
	}
}
