/*
 * Tells a binding whether an answer list is present. It returns true whenever the bound value is a
 * List of SurveyAnswer, even an empty one, and false for null or any other type; converting back
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Garvifen.Common.BusinessObjects.Survey;

namespace Dispatcher.Xaml.Survey.Converters
{
    public class SurveyVoteConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var answers = value as List<SurveyAnswer>;
            if (answers == null)
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
