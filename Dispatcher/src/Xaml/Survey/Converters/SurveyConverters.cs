/*
 * WPF value converters for survey answer text and for the display and keyboard choices of survey
 * question types.
 */
using System;
using System.Windows.Data;
using MarkupExtensions;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Common.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey.Converters
{
	/// <summary>
	/// Turns null or non-string values into an empty string in both directions, so bound text is
	/// never null.
	/// </summary>
	public class AnswerDataConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value as string ?? string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value as string ?? string.Empty;
		}
	}

	public class SurveyDataConverter : IValueConverter
	{
		/// <summary>
		/// Returns true only for a non-empty string, and false for null, empty text or any other
		/// type.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !string.IsNullOrEmpty(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Converting back a bool yields null, since the value is not a string.
			return value as string;
		}
	}

	public class SurveyTypeTextConverter : IValueConverter
	{
		/// <summary>
		/// Casting value to the enum assumes the bound value is an AnswerTypeEnum. Each supported
		/// type selects a translation entry by Uid and returns its text; other types yield null.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var lang = new TranslateExtension();
			switch ((AnswerTypeEnum)value)
			{
				case AnswerTypeEnum.Keyboard:
					lang.Uid = 1807;
					return lang.ToString();
				case AnswerTypeEnum.NumPad:
					lang.Uid = 1808;
					return lang.ToString();
				case AnswerTypeEnum.MultiInput:
					lang.Uid = 1809;
					return lang.ToString();
				default:
					return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: converting back throws.
			throw new NotImplementedException();
		}
	}

	public class SurveyMethodConverter : IValueConverter
	{
		/// <summary>
		/// Keyboard and Numpad answer methods map to the survey keyboard kinds; any other method
		/// returns null.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch ((AnswerMethodEnum)value)
			{
				case AnswerMethodEnum.Keyboard: return KeyboardType.SurveyKeyboard;
				case AnswerMethodEnum.Numpad: return KeyboardType.SurveyNumpad;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
