/*
 * Reads and updates the local catalogue of services, their buttons, groups and parameters, and
 * their integrity and active flags. Lookups go by service id, button id, group id or identity
 * string. Updates take either a single service with a hash or a whole list.
 */
using System;
using System.Collections.Generic;
using Interfaces.ClientService.Data;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBServiceManager
    {
        int? ParentButtonId(int buttonId);
        ButtonInfo GetButtonInfo(int idButton);
        ButtonInfo ButtonInfoToShow(int servId);
        List<ButtonInfo> GetButtonInfos(int[] buttons);

        ServiceInfo ServiceByIdentity(string identityValue);
        bool HasServiceWithIdentity(string identity);
        ServiceInfo GetServiceInfo(int serviceId);

        /// <summary>
        /// filterInvisible defaults to true, so a caller that omits it passes true.
        /// </summary>
        List<ServiceInfo> GetBriefServiceInfoList(int buttonID, bool filterInvisible = true);
        List<ServiceInfo> GetBriefServicesList(IEnumerable<int> services);
        List<ServiceInfo> GetServicesForButton(int buttonId);
        List<ServicesGroup> Groups { get; }
        Dictionary<int, string> ExistingServices { get; }
        int ServicesCount { get; }
        List<int> NotValidServicesList { get; }

        IDictionary<int, IServiceParameter[]> ServiceDataDictionary { get; }
        List<ServiceInfo> ServicesForSearch { get; }
        List<ServiceInfo> GetServicesForGroup(int groupid);
        List<ServiceInfo> GetServiceInfoTop(int pageSize, int newServicesCount, Func<int, bool, bool> filter);
        bool IsServiceActive(int serviceId);

        void UpdateButtonsInfo(ButtonInfo btnInfo);
        void UpdateServicesInfo(List<ServiceInfo> info);
        /// <summary>
        /// This overload takes one service with a string hash, while the list overload takes many
        /// services and no hash.
        /// </summary>
        void UpdateServicesInfo(ServiceInfo serviceInfo, string serviceHash);
        bool IsOnlineValidated(int serviceId);
        void UpdateServiceIntegrity(int servId, bool integrity);
        void UpdateServicesIntegrity(bool integrity);

        void DeleteServiceInfoById(int serviceId);
    }
}
