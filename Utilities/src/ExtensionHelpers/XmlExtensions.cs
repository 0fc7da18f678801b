/*
 * Values read from XML nodes that may be missing: a missing node gives an empty text, null for the
 * nullable forms and 0 for the others. Numbers are read as XML writes them, dates in the format
 * given.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Utilities.ExtensionHelpers
{
    public static class XmlExtensions
    {
        public static string SafeString(this XAttribute attribute)
        {
            return attribute.ToStringValue();
        }

        public static string ToStringValue(this XAttribute attribute)
        {
            return attribute == null ? string.Empty : attribute.Value;
        }

        public static string ToStringValue(this XElement element)
        {
            return element == null ? string.Empty : element.Value;
        }

        public static int ToIntValue(this XAttribute attribute)
        {
            return attribute == null ? 0 : (int)attribute;
        }

        public static decimal ToDecimalValue(this XElement element)
        {
            return element == null ? 0 : (decimal)element;
        }

        public static decimal? ToNullableDecimalValue(this XElement element)
        {
            return (decimal?)element;
        }

        /// <summary>
        /// Null for a missing element or a value not in the format.
        /// </summary>
        public static DateTime? ToNullableDateTimeValue(this XElement element, string format)
        {
            DateTime result;
            return element != null && DateTime.TryParseExact(element.Value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                ? result
                : (DateTime?)null;
        }
    }
}
