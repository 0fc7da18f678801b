/*
 * Multi-value converter that labels a map location with a letter taken from its position in the
 * list of locations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Garvifen.Common.BusinessObjects.Map;

namespace Dispatcher.Xaml
{
	/// <summary>
	/// Возвращает буквенную метку точки на карте по её позиции в списке.
	/// </summary>
	internal class ItemMarkerConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var location = (MapLocation)values.GetValue(0);
			var locations = values.GetValue(1) as List<MapLocation>;
			if (locations == null)
				return string.Empty;

			// Expects values[0] as the location and values[1] as the list. Index 0 gives "A" and
			// index 2 gives "C"; a missing list or a location not in it gives an empty string.
			var index = locations.IndexOf(location);
			if (index == -1)
				return string.Empty;

			return char.ConvertFromUtf32('A' + index);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Only one-way binding is supported, so nothing is converted back.
			return new object[0];
		}
	}
}
