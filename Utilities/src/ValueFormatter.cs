/*
 * Turns values into the text the kiosk stores and sends: a variable's value trimmed, in the
 * invariant culture, and amounts in the culture ConverterHelper parses them with.
 */
using System;
using System.Globalization;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Utilities
{
    public static class ValueFormatter
    {
        /// <summary>
        /// A variable without a value gives an empty string.
        /// </summary>
        public static string Trim(Variable variable)
        {
            return Convert.ToString(variable.Value, CultureInfo.InvariantCulture).Trim();
        }

        public static string FormatAmount(decimal amount, string format)
        {
            return amount.ToString(format, ConverterHelper.Culture);
        }
    }
}
