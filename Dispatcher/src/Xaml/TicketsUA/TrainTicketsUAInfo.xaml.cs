/*
 * Code-behind for the summary page. Back returns to seat selection, Next moves on to summary or
 * payment, and each initialization binds a fresh SummaryVm.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.TicketsUA
{
	public partial class TicketsUATicketInfoClass : Page
	{
		public TicketsUATicketInfoClass()
		{
			InitializeComponent();
		}

		private void BackClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.LoadPage("TicketsUA/SeatSelect", false);
		}

		private void NextClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.LoadSummaryOrReceivePaymentPage();
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			DataContext = new SummaryVm();
		}

	}
}
