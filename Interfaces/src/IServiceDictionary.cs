/*
 * Store of service parameters keyed by service id in Data, which also answers parameter lookups
 * and finds the additional mobile service for a phone number. Load, Reload and Unload manage its
 * contents.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService.Data;

namespace Interfaces
{
    public interface IServiceDictionary: IServiceParametersProvider
    {
        ServiceInfo FindMobileAdditionalService(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null);
        IEnumerable<ServiceInfo> AdditionalServices { get; }

        /// <summary>
        /// Получить или установить коллекцию параметров услуг.
        /// </summary>
        IDictionary<int, IServiceParameter[]> Data { get; set; }

        void Reload();
        void Load();
        void Unload();
    }
}
