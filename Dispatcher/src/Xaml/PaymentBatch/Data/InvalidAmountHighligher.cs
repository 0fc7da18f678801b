/*
 * Picks a brush for a bound flag. The brush given as the binding's converter parameter is used
 * when the flag is true, and DefaultColor is used otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Dispatcher.Xaml.PaymentBatch.Data
{
	public class InvalidAmountHighligher : IValueConverter
	{
		public Brush DefaultColor { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only a boxed true matches; false and null both give DefaultColor.
			if (Equals(value, true)) {
				return parameter;
			}
			return DefaultColor;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
