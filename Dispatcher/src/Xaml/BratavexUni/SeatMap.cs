/*
 * The seat map of a hall with numbered seats (ItemsHost of TicketOrder): every section at its offset
 * in the hall, every seat of its zones at its place, in the zone's colour, labelled with its number,
 * and the sections' labels. A tap on a seat adds it to SelectedSeats or takes it out. The map is
 * scaled to the space the page gives it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garvifen.Common.BusinessObjects.Entertainments;
using Label = Garvifen.Common.BusinessObjects.Entertainments.Label;

namespace Dispatcher.Xaml.BratavexUni
{
    public class SeatMap : ContentControl
    {
        public static readonly DependencyProperty HallProperty =
            DependencyProperty.Register("Hall", typeof(Hall), typeof(SeatMap), new PropertyMetadata(null, HallChanged));

        public SeatMap()
        {
            SelectedSeats = new ObservableCollection<Seat>();
        }

        public Hall Hall
        {
            get { return (Hall)GetValue(HallProperty); }
            set { SetValue(HallProperty, value); }
        }

        public ObservableCollection<Seat> SelectedSeats { get; private set; }

        private static void HallChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (SeatMap)d;
            map.SelectedSeats.Clear();
            var hall = e.NewValue as Hall;
            map.Content = hall == null ? null : new Viewbox { Child = map.Draw(hall) };
        }

        private Canvas Draw(Hall hall)
        {
            var canvas = new Canvas { Width = hall.Width, Height = hall.Height };
            foreach (var section in hall.Sections ?? new Section[0])
            {
                foreach (var zone in section.Zones ?? new Zone[0])
                    foreach (var seat in zone.Seats ?? new Seat[0])
                        Place(canvas, SeatButton(hall, zone, seat), section.HallOffsetX + seat.X, section.HallOffsetY + seat.Y);
                foreach (var label in section.Labels ?? new Label[0])
                    Place(canvas, new TextBlock { Text = label.Text }, section.HallOffsetX + label.X, section.HallOffsetY + label.Y);
            }
            return canvas;
        }

        private ToggleButton SeatButton(Hall hall, Zone zone, Seat seat)
        {
            var button = new ToggleButton
            {
                Content = seat.Number,
                ToolTip = zone.Info,
                Width = hall.PlaceWidth,
                Height = hall.PlaceHeight,
                Background = new SolidColorBrush(zone.SeatsColor)
            };
            if (hall.PlaceFontSize > 0)
                button.FontSize = hall.PlaceFontSize;
            button.Checked += (s, e) => SelectedSeats.Add(seat);
            button.Unchecked += (s, e) => SelectedSeats.Remove(seat);
            return button;
        }

        private static void Place(Canvas canvas, UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            canvas.Children.Add(element);
        }
    }
}
