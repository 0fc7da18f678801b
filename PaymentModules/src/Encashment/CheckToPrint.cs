/*
 * Pairs a receipt template with the parameter values that fill it.
 */
using System.Collections.Specialized;

namespace PaymentModules.Encashment
{
    public class CheckToPrint
    {
        public string Template { get; set; }
        public StringDictionary Parameters { get; set; }
    }
}
