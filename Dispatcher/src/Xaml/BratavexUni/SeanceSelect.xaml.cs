/*
 * Lets the customer pick one session of the chosen show and opens the matching order page.
 * Initialization reads entertainments_list, keeps only sessions still on sale and restores any
 * earlier choice from selected_entertainment. Checking a radio button makes its Entertainment the
 * selection, which is written to entertainment_id and selected_entertainment. When a validation
 * completes, the hall from entertainment_hall is stored as current_hall, and its type picks
 * TicketOrderSimple or TicketOrder.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Entertainments;
using Garvifen.Common.BusinessObjects.Validation;
using Page = Dispatcher.Controls.Page;
using Archiver = Garvifen.Common.BusinessObjects.Archiver;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Логика взаимодействия для SeanceSelect.xaml
    /// </summary>
    public partial class SeanceSelect : Page
    {
        private Entertainment[] entertainments;

        public SeanceSelect()
        {
            InitializeComponent();
        }

        public Entertainment[] Entertainments
        {
            get { return entertainments; }
            set
            {
                if (entertainments != value)
                {
                    entertainments = value;
                    NotifyPropertyChanged("Entertainments");
                }
            }
        }

        private Entertainment selectedEntertainment;

        public Entertainment SelectedEntertainment
        {
            get { return selectedEntertainment; }
            set
            {
                if (value != selectedEntertainment)
                {
                    selectedEntertainment = value;
                    // The id goes to user variables and the whole object to Variables, where
                    // OnInitialized reads it back when the page is shown again.
                    UserVariables["entertainment_id"] = selectedEntertainment.Id;
                    Variables["selected_entertainment"] = selectedEntertainment;
                    NotifyPropertyChanged("SelectedEntertainment");
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            var array = Variables.ValueFor<Entertainment[]>("entertainments_list");
            if (array != null)
            {
                // SellValidTill must be strictly later than now, so a sale ending at 18:00 is kept
                // at 17:59 and dropped at 18:00. The filter runs only once, when the page is
                // built.
                array = array.Where(o => o.SellValidTill > DateTime.Now).ToArray();
                Entertainments = array;
            }
            // If this yields null, the setter compares null with the still-null field and does
            // nothing.
            SelectedEntertainment = Variables.ValueFor<Entertainment>("selected_entertainment");
            // Checked bubbles up from the radio buttons in the session list, so the DataContext of
            // the checked one is its session.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(EntertainmentSelected));
            base.OnInitialized(e);
        }

        private void EntertainmentSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            var radio = routedEventArgs.OriginalSource as RadioButton;
            if (radio != null)
            {
                SelectedEntertainment = radio.DataContext as Entertainment;
            }
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // The request type is not checked, so any completed validation reads the hall. A null
            // hall, or a hall type other than the two below, leaves the page where it is.
            var hall = Archiver.Serializer.ExtractObject<Hall>(Variables.ValueFor<string>("entertainment_hall"));
            if (hall != null)
            {
                Variables["current_hall"] = hall;
                switch (hall.HallType)
                {
                    case HallTypes.WithoutSeats:
                        UIDispatcher.LoadPage("BratavexUni/TicketOrderSimple");
                        break;
                    case HallTypes.WithSeats:
                        UIDispatcher.LoadPage("BratavexUni/TicketOrder");
                        break;
                }
            }
        }
    }
}
