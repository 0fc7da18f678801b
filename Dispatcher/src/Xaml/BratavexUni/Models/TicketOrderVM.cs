/*
 * Plain holder for a hall, a session and a collection of selected seats. None of its properties
 * raises change notifications, so bindings see only the values present when they read them.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Dispatcher.Controls.Base;
using Garvifen.Common.BusinessObjects.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    public class TicketOrderVM
    {
        private ObservableCollection<Seat> selectedSeats;

        public TicketOrderVM()
        {

        }

        public Hall Hall { get; set; }

        public Entertainment Entertainment { get; set; }

        public ObservableCollection<Seat> SelectedSeats
        {
            get { return selectedSeats; }
            set { selectedSeats = value;}
        }
    }
}
