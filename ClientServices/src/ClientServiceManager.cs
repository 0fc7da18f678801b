/*
 * Holds the ordered list of services chosen for payment together with the index of the current
 * one. Clear, and removing the only entry, put back a placeholder entry built on one shared
 * ServiceInfo, which IsDefaultState checks for. The list is a BindingList, and its item-change
 * events are re-raised as changes of the aggregate totals, which are computed on demand from all
 * entries. Adding an entry always makes it current, and setting the index notifies CurrentIndex
 * and CurrentItem listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ClientServices.Annotations;
using Interfaces;
using Interfaces.ClientService;
using log4net;
using Garvifen.Common.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace ClientServices
{
    /// <summary>
    ///     Существующие сервисы на данный момент
    /// </summary>
    internal class ClientServiceManager : INotifyPropertyChanged, IClientServiceManager
    {
        static readonly ILog Logger = LogManager.GetLogger("MultipleServices");
        int currItemIndex;
        PaymentMethod paymentMethod;

        IServiceParametersProvider _serviceParametersProvider;
        protected IServiceParametersProvider ServiceParametersProvider
        {
            get { return _serviceParametersProvider ?? (_serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>()); }
        }
        
        /// <summary>
        /// This is the one shared placeholder; IsDefaultState compares the current item's Service
        /// against this instance.
        /// </summary>
        readonly ServiceInfo defaultServiceInfo = new ServiceInfo
        {
            Service = new Service
            {
                Activated = true
            }
        };

        IServiceDictionary serviceDictionary;
        protected IServiceDictionary ServiceDictionary
        {
            get { return serviceDictionary ?? (serviceDictionary = DependencyManager.Resolve<IServiceDictionary>()); }
        }

        internal ClientServiceManager()
        {
            var list = new BindingList<IClientService>();
            // The handler is attached before Clear runs, so the placeholder insertion already goes
            // through it.
            list.ListChanged += services_ListChanged;
            ClientServices = list;
            Clear();
        }

        void services_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only item changes with a property name pass. An entry's property is re-raised as the
            // aggregate that depends on it; for example, TotalCashSum changing raises PaidCash.
            // Additions and removals raise nothing here.
            if (e.ListChangedType == ListChangedType.ItemChanged && e.PropertyDescriptor != null)
            {
                var propName = e.PropertyDescriptor.Name;
                switch (propName)
                {
                    case "MaxPossibleCash":
                        NotifyPropertyChanged("MaxPossibleCash");
                        break;
                    case "UserMoneyInput":
                        NotifyPropertyChanged("AllMoneyReceived");
                        break;
                    case "IsDelivery":
                        NotifyPropertyChanged("HasPaymentForDelivery");
                        NotifyPropertyChanged("AllMoneyReceived");
                        break;
                    case "TotalCashSum":
                        NotifyPropertyChanged("PaidCash");
                        break;
                    case "MinRequiredCash":
                        NotifyPropertyChanged("RequiredCash");
                        break;
                }
            }
        }

        /// <summary>
        /// Сбрасываем поля "Освоить все деньги"
        /// </summary>
        public void ClearDelivery()
        {
            foreach (var info in ClientServices)
            {
                info.IsDelivery = false;
            }
        }

        public BindingList<IClientService> ClientServices { get; private set; }

        public int CurrentIndex
        {
            get { return currItemIndex; }
            set
            {
                // Values above the last index are clamped; for example, 5 with three entries
                // becomes 2. Negative values are stored as they are, and RemoveVariable reads this
                // to detect an empty list.
                if (value > ClientServices.Count-1)
                {
                    Logger.WarnFormat("Попытка установить значение больше допустимого ({0} > {1})", value, ClientServices.Count - 1);
                    value = ClientServices.Count - 1;
                }

                currItemIndex = value;
                NotifyCurrentServiceChanged();
            }
        }

        public IClientService ClientServiceByServiceInfo(ServiceInfo info)
        {
            return ClientServices.FirstOrDefault(o => o.Service == info);
        }

        public IClientService CurrentItem
        {
            // Null whenever the index is out of range, for example -1.
            get { return ClientServices.ElementAtOrDefault(currItemIndex); }
            // An item not in the list gives IndexOf -1, which is stored as the index.
            set { CurrentIndex = ClientServices.IndexOf(value); }
        }

        public IClientService this[int idx]
        {
            get { return ClientServices[idx]; }
            set { ClientServices[idx] = value; }
        }

        public IClientService LastItem
        {
            get { return ClientServices[LastItemIndex]; }
            set { ClientServices[LastItemIndex] = value; }
        }

        public int LastItemIndex
        {
            get { return ClientServices.Count - 1; }
        }

        public bool AllMoneyReceived
        {
            // True when every entry has a user-entered amount or is marked for delivery; an empty
            // list also gives true.
            get { return !ClientServices.Any(o => !o.UserMoneyInput.HasValue && !o.IsDelivery); }
        }

        public bool HasPaymentForDelivery
        {
            get { return ClientServices.Any(o => o.IsDelivery); }
        }


        public decimal MaxPossibleCash
        {
            get { return ClientServices.Sum(o => o.MaxPossibleCash); }
        }


        public decimal RequiredCash
        {
            // Rounded up after summing; for example, 10.20 + 5.50 = 15.70 becomes 16.
            get { return Math.Ceiling(ClientServices.Sum(variable => variable.MinRequiredCash)); }
        }

        public decimal PaidCash
        {
            get { return ClientServices.Sum(o => o.TotalCashSum); }
        }

        public IClientService AdditionalMobileService
        {
            get
            {
                var mobileNumberVariable = LastItem.Variables.FirstOrDefault(o => o.Name == "tel_number" && o.Value != null);
                // An entry whose PropsStr mentions both tel_number and parcelcode takes priority.
                // The last entry's number is used only when no such entry exists.
                var serviceWithNumber =
                    ClientServices.FirstOrDefault(
                        r => r.PropsStr.Contains("tel_number") && r.PropsStr.Contains("parcelcode"));
                var serviceNumberVariable =
                    serviceWithNumber != null ? serviceWithNumber.Variables.FirstOrDefault(o => o.Name == "tel_number" && o.Value != null) : null;

                if (mobileNumberVariable == null || serviceWithNumber != null)
                    mobileNumberVariable = serviceNumberVariable;

                if (mobileNumberVariable != null)
                {
                    var info = ServiceDictionary.FindMobileAdditionalService(mobileNumberVariable.Value.ToString());
                    // When the chosen number finds no additional service, the lookup is retried
                    // with the parcel entry's number.
                    if (info == null && serviceNumberVariable != null)
                        info = ServiceDictionary.FindMobileAdditionalService(serviceNumberVariable.Value.ToString());
                    if (info != null)
                    {
                        // The found service's name is overwritten with the phone number. The
                        // returned entry is new and is not added to the list.
                        info.Service.ServiceName = mobileNumberVariable.Value.ToString();
                        return new ClientServiceData(info)
                        {
                            Variables = { new Variable(mobileNumberVariable) },
                            DisplayData = mobileNumberVariable.Value.SafeString(),
                            IsValid = true
                        };
                    }
                }

                return null;
            }
        }

        public IEnumerable<IClientService> AdditionalServices
        {
            get
            {
                // At most four services, each wrapped in a new entry already marked valid and not
                // added to the list.
                return ServiceDictionary
                    .AdditionalServices.Take(4)
                    .Select(o => new ClientServiceData(o)
                    {
                        IsValid = true,
                        DisplayData = o.Service.ServiceName
                    }).Cast<IClientService>();
            }
        }

        public IClientService CreateVariable(ServiceInfo service)
        {
            var variable = new ClientServiceData(service);
            // The entry page comes from the EntryPage parameter for the service's ID and may be
            // null.
            variable.EntryPage = ServiceParametersProvider.GetValue<string>(variable.ServiceId, "EntryPage");
            return variable;
        }

        public void AddService(ServiceInfo service)
        {
            AddVariable(CreateVariable(service));
        }

        [OnUIThread]
        public void AddVariable(IClientService mVar)
        {
            Logger.Info(string.Format("Добавляем сервис {0}", mVar));
            ClientServices.Add(mVar);
            // Each addition makes the new entry current and raises the current-item notifications.
            CurrentIndex = ClientServices.Count - 1;
        }

        public void RemoveVariable(IClientService mVar)
        {
            Logger.InfoFormat("Удаляем сервис {0}", mVar);
            ClientServices.Remove(mVar);

            // After removal the last entry becomes current. Removing the only entry sets the index
            // to -1, which triggers Clear and so brings back the placeholder.
            CurrentIndex = ClientServices.Count - 1;
            if (CurrentIndex < 0)
                Clear();
        }

        public void RemoveVariable(int index)
        {
            Logger.InfoFormat("Удаляем сервис по индексу {0}", index);
            RemoveVariable(ClientServices[index]);

            if (CurrentIndex < 0)
                Clear();
        }

        public void RemoveCurrentVariable()
        {
            IClientService variable = CurrentItem;
            // Does nothing when the index points at no entry.
            if (variable != null) RemoveVariable(variable);
        }

        public void Clear()
        {
            // Afterwards exactly one entry exists, the placeholder, and it is current at index 0.
            ClientServices.Clear();
            AddVariable(new ClientServiceData(defaultServiceInfo));
        }

        public void NotifyCurrentServiceChanged()
        {
            NotifyPropertyChanged("CurrentIndex");
            NotifyPropertyChanged("CurrentItem");
        }

        public bool IsDefaultState
        {
            // True only when the single entry in the list is the placeholder.
            get { return ClientServices.Count == 1 && CurrentItem.Service == defaultServiceInfo; }
        }

        #region methods

        /// <summary>
        ///     Выбранный способ оплаты
        /// </summary>
        public PaymentMethod PaymentMethod
        {
            get { return paymentMethod; }
            set
            {
                // Listeners are told only when the value actually changes.
                if (paymentMethod != value)
                {
                    paymentMethod = value;
                    NotifyPropertyChanged("PaymentMethod");
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
