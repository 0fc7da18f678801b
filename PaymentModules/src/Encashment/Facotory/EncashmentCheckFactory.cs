/*
 * Always uses a NorviliaEncashmentCheckProvider, created in the constructor, and forwards Create to
 * it. Any exception the provider throws for missing parameters therefore reaches the caller
 * unchanged.
 */
using System.Collections.Specialized;
using PaymentModules.Encashment.Providers;

namespace PaymentModules.Encashment.Facotory
{
    public class EncashmentCheckFactory : IEncashmentCheckFactory
    {
        private IEncashmentCheckProvider _checkProvider;

        public EncashmentCheckFactory()
        {
            SetupCheckProvider();
        }

        private void SetupCheckProvider()
        {
            _checkProvider = new NorviliaEncashmentCheckProvider();
        }

        public CheckToPrint Create(StringDictionary contextParams)
        {
            return _checkProvider.Create(contextParams);
        }
    }
}
