/*
 * Caches validation results: it saves an output against its input, looks an output up by its
 * input, and clears the whole cache.
 */
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.NonCashPayments;

namespace Interfaces.DB
{
    public interface IDBRequestCacheManager
    {
        void ClearCachedRequests();
        OutValidateArgs GetCachedRequest(InValidateArgs validateArgs);
        void SaveCachedRequest(InValidateArgs inValidateArgs, OutValidateArgs outValidateArgs);
    }
}
