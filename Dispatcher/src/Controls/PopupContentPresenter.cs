/*
 * A content presenter that carries a BlurBackground flag and re-raises changes to that dependency
 * property as PropertyChanged events named after it. The shared static callback is the bridge. WPF
 * calls it on every BlurBackground change, and it forwards the property name so code listening
 * through INotifyPropertyChanged hears the same change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls
{
	public class PopupContentPresenter : ContentPresenter, INotifyPropertyChanged
	{
		/// <summary>
		/// Свойство, отвечающее за то, должен ли элемент, на котором его поставили, размываться.
		/// </summary>
		public static readonly DependencyProperty BlurBackgroundProperty =
			DependencyProperty.Register("BlurBackground", typeof (bool), typeof (PopupContentPresenter),
			                            new PropertyMetadata(false, PropertyChangedCallback));

		public bool BlurBackground
		{
			get
			{
				return (bool)GetValue(BlurBackgroundProperty);
			}
			set
			{
				SetValue(BlurBackgroundProperty, value);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a handler removed between the check and the call
			// cannot leave a null to invoke.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private static void PropertyChangedCallback(DependencyObject dependencyObject,
		                                            DependencyPropertyChangedEventArgs args)
		{
			// The callback is static and shared, so it casts back to the instance and ignores any
			// other object type.
			var obj = dependencyObject as PopupContentPresenter;
			if (obj != null)
			{
				obj.OnPropertyChanged(args.Property.Name);
			}
		}
	}
}
