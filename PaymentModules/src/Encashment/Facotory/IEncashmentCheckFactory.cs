/*
 * Contract for turning context parameters into a printable receipt.
 */
using System.Collections.Specialized;

namespace PaymentModules.Encashment.Facotory
{
    public interface IEncashmentCheckFactory
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
