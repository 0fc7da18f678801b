/*
 * One row of the simple order page: a zone and the number of tickets wanted in it, each raising a
 * change notification only when its value actually differs.
 */
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    public class ZoneVM: PageVM
    {
        private Zone zone;
        private int ticketCount;

        public ZoneVM(Zone zoneValue)
        {
            Zone = zoneValue;
        }

        public Zone Zone
        {
            get { return zone; }
            set
            {
                if (zone != value)
                {
                    zone = value;
                    NotifyPropertyChanged("Zone");
                }
            }
        }

        public int TicketCount
        {
            get { return ticketCount; }
            set
            {
                // TicketOrderSimpleVM recomputes the total on each notification, so an unchanged
                // value stays silent.
                if (ticketCount != value)
                {
                    ticketCount = value;
                    NotifyPropertyChanged("TicketCount");
                }
            }
        }
    }
}
