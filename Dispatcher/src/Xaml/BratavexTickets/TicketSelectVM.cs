/*
 * Holds the event-page state: all parsed days, the chosen day and session, the ticket count and a
 * six-day window over the days that two scroll commands move. Setters raise notifications for the
 * computed TotalAmount and CanGoNext, which are never stored, so the UI recalculates them whenever
 * their inputs change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Helpers;
using log4net;

//Description: ticket select vm

namespace Dispatcher.Xaml.BratavexTickets
{
    class TicketSelectVM : PageVM
    {


        #region Properties

        /// <summary>
        /// Null until CreateVM assigns it; ShowDays needs it set.
        /// </summary>
        private List<Day> days;
        /// <summary>
        /// All event days.
        /// </summary>
        public List<Day> Days
        {
            get { return days; }
            set
            {
                days = value;
                NotifyPropertyChanged("Days");
            }
        }
        private Day selectedDay;
        public Day SelectedDay
        {
            get { return selectedDay; }
            set { if (selectedDay != value)
                {
                    selectedDay = value;
                    NotifyPropertyChanged("SelectedDay");
                    NotifyPropertyChanged("TotalAmount");
                }
            }
        }

        /// <summary>
        /// The page of days currently visible to the client.
        /// </summary>
        public IEnumerable<Day> ShowDays
        {
            // The offset counts whole pages: at ShowOffset 2 it skips 12 days and shows days 13 to
            // 18.
            get { return Days.Skip(showOffset * ShowCount).Take(ShowCount); }
        }

        private Seance selectedSeance;
        public Seance SelectedSeance
        {
            get { return selectedSeance; }
            set { if (selectedSeance != value)
                {
                    selectedSeance = value;
                    NotifyPropertyChanged("SelectedSeance");
                    NotifyPropertyChanged("TotalAmount");
                    NotifyPropertyChanged("CanGoNext");
                } }
        }

        /// <summary>
        /// Starts at 1, so choosing a session alone satisfies CanGoNext.
        /// </summary>
        private int ticketsCount = 1;
        public int TicketsCount
        {
            get { return ticketsCount; }
            set { if (ticketsCount != value)
                {
                    ticketsCount = value;
                    NotifyPropertyChanged("TicketsCount");
                    NotifyPropertyChanged("TotalAmount");
                    NotifyPropertyChanged("CanGoNext");
                } }
        }
        

        const int ShowCount = 6;

        private int showOffset;
        /// <summary>
        /// Private and changed only by the scroll commands; ShowDays is announced too because it is
        /// computed from the offset.
        /// </summary>
        int ShowOffset
        {
            get { return showOffset; }
            set
            {
                if (showOffset != value)
                {
                    showOffset = value;
                    NotifyPropertyChanged("ShowOffset");
                    NotifyPropertyChanged("ShowDays");
                }
            }
        }

        public decimal TotalAmount
        {
            get
            {
                if (SelectedSeance == null) return decimal.Zero;

                // Computed on every read, e.g. a price of 250 with 3 tickets gives 750; with no
                // session it is zero.
                return SelectedSeance.Price * TicketsCount;
            }
        }

        public bool CanGoNext
        {
            get { return SelectedSeance != null && TicketsCount > 0; }
        }

        #endregion
        #region Commands
        public ICommand ScrollLeftCommand
        {
            get
            {
                // A new command is created on every get; its can-execute check reads the field, so
                // scrolling left stops at the first page.
                return new RelayCommand(o => ShowOffset--, o => showOffset > 0);
            }
        }
        public ICommand ScrollRightCommand
        {
            get
            {
                // Integer division sets the last offset: with 14 days, 14 / 6 = 2, so offsets 0 to
                // 2 show days 1–6, 7–12 and 13–14.
                return new RelayCommand(o => ShowOffset++, o => Days != null && showOffset < Days.Count / ShowCount);
            }
        }
        #endregion
    }
    #region Entities

    /// <summary>
    /// Sessions starts as an empty list so GetItem can add to it directly; ToString returns DayDesc
    /// wherever the object itself is displayed.
    /// </summary>
    public class Day
    {
        public Day()
        {
            Sessions = new List<Seance>();
        }
        public override string ToString()
        {
            return DayDesc; 
        }
        public string DayDesc { get; set; }
        public DateTime? Date { get; set; }
        public List<Seance> Sessions { get; set; }
    }
    #endregion

}
