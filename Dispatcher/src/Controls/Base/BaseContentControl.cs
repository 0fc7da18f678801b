/*
 * Base of the kiosk's pages, pop-ups and keyboard containers: one log for all of them,
 * PropertyChanged, and a dependency property callback that reports a change under the property's
 * own name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace Dispatcher.Controls.Base
{
	public class BaseContentControl : ContentControl, INotifyPropertyChanged
	{
		public static readonly ILog Logger = LogManager.GetLogger("Dispatcher");

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var control = dependencyObject as BaseContentControl;
			if (control != null)
				control.NotifyPropertyChanged(args.Property.Name);
		}
	}
}
