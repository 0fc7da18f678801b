/*
 * Holds one trip row read from XML as plain strings, plus a checkable flag for selection in a
 * bound list. The XContainer constructor reads each named child element and trims it. Nothing is
 * parsed into numbers or dates, so price and seat count stay as text.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Norrolio
{
    public class NorrolioDataItem : INotifyPropertyChanged
    {
        public NorrolioDataItem() {}
        public NorrolioDataItem(XContainer xel)
        {
            ID = xel.Element(@"Id").ToStringValue().Trim();
            DepartureStation = xel.Element(@"DepartureStation").ToStringValue().Trim();
            ArrivalStation = xel.Element(@"ArrivalStation").ToStringValue().Trim();
            TripNumber = xel.Element(@"TripNumber").ToStringValue().Trim();
            DepartureDate = xel.Element(@"DepartureDate").ToStringValue().Trim();
            ArrivalDate = xel.Element(@"ArrivalDate").ToStringValue().Trim();
            BusModel = xel.Element(@"BusModel").ToStringValue().Trim();
            TicketPrice = xel.Element(@"TicketPrice").ToStringValue().Trim();
            FreeSeatsCount = xel.Element(@"FreeSeatsCount").ToStringValue().Trim();
        }

        private bool isChecked;
        /// <summary>
        /// Only IsChecked raises PropertyChanged; the others are plain auto-properties, so bound
        /// views do not see later changes to them.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    NotifyPropertyChanged(@"IsChecked");
                }
            }
        }

        public string ID { get; set; }
        public string DepartureStation { get; set; }
        public string ArrivalStation { get; set; }
        public string TripNumber { get; set; }
        public string DepartureDate { get; set; }
        public string ArrivalDate { get; set; }
        public string BusModel { get; set; }
        public string TicketPrice { get; set; }
        public string FreeSeatsCount { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so it cannot become null between the check and
        /// the call if the last subscriber detaches.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
