/*
 * Maps a survey answer type to a list SelectionMode for one-way binding: radio lists allow one
 * selection, while add-number and check-list answers allow several. Any other answer type yields
 * null, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using Garvifen.Common.BusinessObjects.Survey;
using System.Windows.Controls;

namespace Dispatcher.Xaml.Survey.Converters
{
    public class SurveyTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((AnswerTypeEnum)value)
            {
                case AnswerTypeEnum.RadioList:
                    return SelectionMode.Single;
                case AnswerTypeEnum.AddNumber:
                case AnswerTypeEnum.CheckList:
                    return SelectionMode.Multiple;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
