/*
 * Ticket count entry for halls without numbered seats, with one row per zone; the counts are
 * written to user variables before the phone page opens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Xaml.BratavexUni.Models;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects.Entertainments;
using Page = Dispatcher.Controls.Page;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Логика взаимодействия для TicketOrderSimple.xaml 
    /// </summary>
    public partial class TicketOrderSimple : Page
    {
        public TicketOrderSimple()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            // ModelFor receives a factory for the view model. CreateVM returns null when
            // current_hall is missing, and then NextClick does nothing.
            DataContext = VariableCachedData.ModelFor(() => (TicketOrderSimpleVM) CreateVM());
            base.OnInitialized(e);
        }

        private TicketOrderSimpleVM CreateVM()
        {
            var hall = Variables.ValueFor<Hall>("current_hall");
            if (hall != null)
            {
                var zones = new List<Zone>();
                // The zones of every section are flattened into one list, in section order.
                foreach (var section in hall.Sections)
                {
                    zones.AddRange(section.Zones);
                }
                return new TicketOrderSimpleVM(zones.Select(o => new ZoneVM(o)).ToArray());
            }
            return null;
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as TicketOrderSimpleVM;
            int counter = 0;
            if (viewModel == null) return;
            // Only zones with a positive count are written, under consecutive indices. For counts
            // 2, 0, 3 on zones A, B, C the result is zone_id_0 = A, seats_count_0 = 2, zone_id_1 =
            // C, seats_count_1 = 3, and seats_count = 2, which is the number of pairs rather than
            // tickets.
            foreach (var item in viewModel.Zones)
            {
                if (item.TicketCount > 0)
                {
                    UserVariables["zone_id_" + counter] = item.Zone.Id;
                    UserVariables["seats_count_" + counter] = item.TicketCount;
                    counter++;
                }
            }
            Variables["seats_count"] = counter;
            UIDispatcher.LoadPage("BratavexUni/PhoneEnter");
        }
    }
}
