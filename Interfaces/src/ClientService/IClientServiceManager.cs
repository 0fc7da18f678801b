/*
 * Manages the ordered services of a session, with a current item, a last item, money totals across
 * all items, and delivery state. The list is a BindingList, so views bound to it receive
 * ListChanged when items are added or removed through it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.ClientService
{
    public interface IClientServiceManager
    {
        BindingList<IClientService> ClientServices { get; }

        int CurrentIndex { get; set; }

        IClientService ClientServiceByServiceInfo(ServiceInfo info);
        IClientService CurrentItem { get; set; }

        IClientService LastItem { get; set; }

        int LastItemIndex { get; }

        bool AllMoneyReceived { get; }

        bool HasPaymentForDelivery { get; }

        decimal RequiredCash { get; }
        decimal PaidCash { get; }

        decimal MaxPossibleCash { get; }

        IEnumerable<IClientService> AdditionalServices { get; }

        IClientService AdditionalMobileService { get; }

        bool IsDefaultState { get; }

        void ClearDelivery();

        IClientService this[int idx] { get; set; }
        void AddVariable(IClientService mVar);
        IClientService CreateVariable(ServiceInfo service);
        void AddService(ServiceInfo service);
        void RemoveVariable(IClientService mVar);
        void RemoveVariable(int index);
        void RemoveCurrentVariable();
        void Clear();
        void NotifyCurrentServiceChanged();

        Garvifen.Common.BusinessObjects.PaymentMethod PaymentMethod { get; set; }

        /// <summary>
        /// PropertyChanged is declared directly instead of by inheriting INotifyPropertyChanged, so
        /// the manager cannot be passed where that interface is required.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;


    }
}
