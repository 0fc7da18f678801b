/*
 * Signals missing required context parameters and carries the parameters that were supplied.
 */
using System;
using System.Collections.Specialized;

namespace PaymentModules.Encashment.Providers
{
    public class InvalidContextParamsException : Exception
    {
        public StringDictionary ContextParams { get; set; }
    }
}
