/*
 * Lets the customer choose seats in a hall for a selected event. The view model, built from the
 * "current_hall" and "selected_entertainment" variables, comes from VariableCachedData and is also
 * the DataContext. On next, the page writes the event, hall and seat selection into variables,
 * including one numbered section, zone and seat id triple per chosen seat. It then opens the phone
 * entry page. Going back returns to the previous page and drops the cached view model.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.BratavexUni.Models;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Entertainments;
using System;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Логика взаимодействия для TicketOrder.xaml
    /// </summary>
    public partial class TicketOrder : Page
    {
        public TicketOrder()
        {
            InitializeComponent();
        }

        TicketOrderVM vm;

        protected override void OnInitialized(EventArgs e)
        {
            // DataContext and the vm field are set before base.OnInitialized runs.
            DataContext = vm = VariableCachedData.ModelFor(CreateVM);
            base.OnInitialized(e);
        }

        TicketOrderVM CreateVM()
        {
            var res = new TicketOrderVM();

            var hall = Variables.ValueFor<Hall>("current_hall");
            res.Hall = hall;

            // When "selected_entertainment" is not an Entertainment, the view model's
            // Entertainment is left unset.
            var currEnt = Variables["selected_entertainment"] as Entertainment;
            if (currEnt != null)
            {
                res.Entertainment = currEnt;
            }

            return res;

        }

        private void NextClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // These prefixes match the numbered variables written below, such as "seat_id_0" and
            // "seat_id_1".
            var varsToRemove = new[] { "section_id", "zone_id", "seat_id" };
         
            var ent = vm.Entertainment;

            Variables["entertainment_name"] = ent?.Name;
            Variables["entertainment_date"] = ent?.StartDateDesc;
            Variables["hall_name"] = vm.Hall.Description;
            Variables["seats_count"] = ItemsHost.SelectedSeats.Count;
            Variables["selected_seats"] = ItemsHost.SelectedSeats.AggregatedStringWithSeparator(",");

            // Every variable whose name begins with one of the prefixes is removed, ignoring case.
            // Numbered entries from an earlier selection are cleared before the new ones are
            // written. A previous choice of three seats followed by a new one of two would
            // otherwise leave "seat_id_2" behind.
            Variables.RemoveWhere(o => varsToRemove.Any(v => o.Name.StartsWith(v,StringComparison.InvariantCultureIgnoreCase)));

            // Seats are numbered in the hall's section, zone and seat order, not in the order they
            // were picked. Indexes are contiguous from 0: with two seats selected, _0 and _1 are
            // written.
            int index = 0;
            foreach (var section in ItemsHost.Hall.Sections)
            {
                foreach (var zone in section.Zones)
                {
                    // Zones without a seat list are skipped.
                    if (zone.Seats != null)
                        foreach (var seat in zone.Seats)
                        {
                            if (ItemsHost.SelectedSeats.Contains(seat))
                            {
                                UserVariables["section_id_" + index] = section.Id;
                                UserVariables["zone_id_" + index] = zone.Id;
                                UserVariables["seat_id_" + index] = seat.Id;

                                index++;
                            }
                        }
                }
            }
            

            vm.SelectedSeats = ItemsHost.SelectedSeats;
            UIDispatcher.LoadPage("BratavexUni/PhoneEnter");
        }

        protected override void ValidationComplete(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.LoadPage("BratavexUni/PhoneEnter");
        }

        private void BackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            UIDispatcher.GoToPreviousPage();
            // The cache is cleared after navigating back, so the next visit builds a new view
            // model through CreateVM.
            VariableCachedData.InvalidateCache<TicketOrderVM>();
        }
    }
}
