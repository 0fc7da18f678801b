/*
 * Base of the kiosk's tiles (a service button is one). A release of the mouse or a touch on it
 * raises the bubbling Clicked event with the tile as its source, so a page handles all its tiles
 * in one place. Dependency property changes reach OnPropertyUpdated, which by default reports
 * them as PropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dispatcher.Controls.Base
{
	public class BaseControl : Control, INotifyPropertyChanged
	{
		public static readonly RoutedEvent ClickedEvent =
			EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseControl));

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var control = dependencyObject as BaseControl;
			if (control != null)
				control.OnPropertyUpdated(args);
		}

		public virtual void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			NotifyPropertyChanged(args.Property.Name);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			RaiseEvent(new RoutedEventArgs(ClickedEvent, this));
		}
	}
}
