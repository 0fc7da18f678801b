/*
 * Lenient conversions of values that come as text or boxed numbers from variables, settings and
 * the server. Nothing here throws: a null, empty or unreadable value gives null for the nullable
 * forms, 0 for the others and an empty string for SafeString. Numbers are read in Culture, the
 * invariant culture without digit groups, and a decimal comma is read as a point.
 */
using System;
using System.Globalization;
using Interfaces.Language;

namespace Utilities.ExtensionHelpers
{
    public static class ConverterHelper
    {
        /// <summary>
        /// Amounts are written and read in it: "2400.00", with no group separator, reads back here and
        /// in the utility formulas.
        /// </summary>
        public static readonly CultureInfo Culture = UngroupedInvariantCulture();

        public static string SafeString(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static int ToInt(this object value)
        {
            return value.ToNullableInt() ?? 0;
        }

        public static int? ToNullableInt(this object value)
        {
            int result;
            return int.TryParse(Text(value), NumberStyles.Integer, Culture, out result) ? result : (int?)null;
        }

        public static long? ToNullableLong(this object value)
        {
            long result;
            return long.TryParse(Text(value), NumberStyles.Integer, Culture, out result) ? result : (long?)null;
        }

        public static decimal? ToNullableDecimal(this object value)
        {
            decimal result;
            return decimal.TryParse(Text(value).Replace(',', '.'), NumberStyles.Float, Culture, out result) ? result : (decimal?)null;
        }

        public static decimal SafeDecimal(this object value)
        {
            return value.ToNullableDecimal() ?? 0;
        }

        public static decimal ParseDecimal(this string value)
        {
            return value.SafeDecimal();
        }

        /// <summary>
        /// The text the language context holds for the value when the value is a text uid, the
        /// value itself otherwise.
        /// </summary>
        public static string Localize(this string value)
        {
            var languageContext = DependencyManager.Resolve<ILanguageContext>();
            return (languageContext == null ? null : languageContext.Translate(value)) ?? value;
        }

        private static CultureInfo UngroupedInvariantCulture()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSizes = new[] { 0 };
            return CultureInfo.ReadOnly(culture);
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, Culture).Trim();
        }
    }
}
