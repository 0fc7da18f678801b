/*
 * View model for the simple order page: it holds the zone rows and recomputes the total price
 * whenever any row changes.
 */
using System.Linq;
using System.Windows.Controls;
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    public class TicketOrderSimpleVM: PageVM
    {
        public TicketOrderSimpleVM(ZoneVM[] zones)
        {
            Zones = zones;
            foreach (var zone in zones)
            {
                if (zone != null)
                {
                    zone.PropertyChanged += PcPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change on a row, whether count or zone, raises TotalPrice so that the bound total is
        /// read again.
        /// </summary>
        private void PcPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("TotalPrice");
        }

        public ZoneVM[] Zones { get; set; } 

        public decimal TotalPrice
        {
            get
            {
                // Computed on each read: 2 tickets at 500 plus 1 ticket at 300 give 1300.
                return Zones.Sum(o => o.TicketCount*o.Zone.TicketPrice);
            }
        }
    }
}
