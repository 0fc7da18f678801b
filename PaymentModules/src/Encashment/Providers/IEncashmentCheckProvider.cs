/*
 * Contract for a receipt source that builds a CheckToPrint from context parameters.
 */
using System.Collections.Specialized;

namespace PaymentModules.Encashment.Providers
{
    public interface IEncashmentCheckProvider
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
