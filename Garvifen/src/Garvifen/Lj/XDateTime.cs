/*
 * Parses a date with the current culture first and, only if that fails, with each named culture in
 * turn, stopping at the first success. When every attempt fails it returns false.
 */
using System;

namespace Garvifen.Lj
{
    public class XDateTime
    {
        public static bool TryParse(string value, string[] cultures, out DateTime outValue)
        {
            var isValid = DateTime.TryParse(value, out outValue);
            if(!isValid)
            {
                foreach(var cultureName in cultures)
                {
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
                    isValid = DateTime.TryParse(value, culture, System.Globalization.DateTimeStyles.None, out outValue);
                    if(isValid)
                    {
                        break;
                    }
                }
            }
            return isValid;
        }
    }
}
