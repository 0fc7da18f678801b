/*
 * Keeps the per-customer state around the shared list of services chosen for payment. Its
 * collaborators are resolved from DependencyManager on first use and then cached in fields.
 * Loading a service writes its ServiceInfo and entry page onto the manager's current item and
 * checks the ExpirationDate parameter. It then opens either the entry page or the disabled-service
 * page. Before payment, RemoveInvalidServices drops entries not marked valid, and PayMethod and
 * AvailablePaymentMethods work out how the remaining entries are paid. Clear and ClearContext
 * reset everything for the next customer, and ClearContext also closes kiosk locks.
 */
using System;
using System.Linq;
using System.Threading;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.DB;
using Interfaces.PaymentReceiver;
using Interfaces.Statistic;
using Interfaces.UI;
using log4net;
using Garvifen.Common.BusinessObjects;
using Utilities;
using Interfaces.CashValidator;

namespace ClientServices
{
    internal class ClientServiceContext : IClientServiceContext
    {
        #region constructor and props

        /// <summary>
        /// Both proxies are created with the context and never reassigned; the second is
        /// constructed with VariableType.UserEntered, the first with no type.
        /// </summary>
        readonly IServiceVariableProxy _allVariables = new ServiceVariableProxy();
        readonly IServiceVariableProxy _userVariables = new ServiceVariableProxy(VariableType.UserEntered);

        public IServiceVariableProxy AllVariables { get { return _allVariables; } }

        public IServiceVariableProxy UserVariables { get { return _userVariables; } }

        public IClientServiceManager ClientServiceManager
        {
            // Resolved on the first read and stored in the field below, so later reads return the
            // same instance; the other lazy properties work the same way.
            get { return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); }
        }

        protected IPaymentsReceiver PaymentsReceiver
        {
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        protected IUIManager UIManager
        {
            get { return _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>()); }
        }

        protected IServiceParametersProvider ServiceParametersProvider
        {
            get { return _serviceParametersProvider ?? (_serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>()); }
        }

        protected IDBServiceManager ServiceInfoProvider
        {
            get { return _dbServiceManager ?? (_dbServiceManager = DependencyManager.Resolve<IDBServiceManager>()); }
        }

        protected IDBKioskLockManager KioskLockManager
        {
            get { return _kioskLockManager ?? (_kioskLockManager = DependencyManager.Resolve<IDBKioskLockManager>()); }
        }

        IClientServiceManager _clientServiceManager;
        IPaymentsReceiver _paymentsReceiver;
        IUIManager _uiManager;
        IServiceParametersProvider _serviceParametersProvider;
        IDBServiceManager _dbServiceManager;
        IDBKioskLockManager _kioskLockManager;

        ICashValidator CashValidator
        {
            // Unlike the other dependencies, this one is resolved again on every read rather than
            // cached.
            get { return DependencyManager.Resolve<ICashValidator>(); }
        }

        protected IStatisticAccounter StatisticAccounter { get { return _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>()); } }
        IStatisticAccounter _statisticAccounter;

        #endregion


        #region helper methods

        public int CurrentServiceID
        {
            get
            {
                var currentItem = ClientServiceManager.CurrentItem;

                // Returns 0 when the manager's index points past the list, because CurrentItem is
                // then null.
                return currentItem != null ? currentItem.ServiceId : 0;
            }
        }

        public ServiceStatus CurrentServiceStatus
        {
            // Goes through GetServiceStatus, so it reports Expired only from the ExpirationDate
            // parameter of the current item's service.
            get { return GetServiceStatus(ClientServiceManager.CurrentItem.Service); }
        }

        /// <summary>
        /// Swaps the service on the current item without loading any page; an unknown ID is only
        /// logged and the current item is left unchanged.
        /// </summary>
        public void ChangeUpService(int serviceID)
        {
            var info = ServiceInfoProvider.GetServiceInfo(serviceID);
            if (info == null)
            {
                Logger.DebugFormat("Сервис {0} не найден", serviceID);
                return;
            }

            SetCurrentService(info);
        }

        /// <summary>
        /// The EntryPage parameter replaces the item's entry page only when it is set; otherwise
        /// the item keeps whatever entry page it had. Listeners are notified last, so they see both
        /// changes.
        /// </summary>
        void SetCurrentService(ServiceInfo info)
        {
            ClientServiceManager.CurrentItem.Service = info;

            var serviceId = info.Service.ServiceID;
            
            var entryPage = ServiceParametersProvider.GetValue<string>(serviceId, "EntryPage");
            if (entryPage != null)
            {
                ClientServiceManager.CurrentItem.EntryPage = entryPage;
            }

            ClientServiceManager.NotifyCurrentServiceChanged();
        }

        /// <summary>
        /// Загружает только сервис. без перезагрузки страницы
        /// </summary>
        /// <param name="info"></param>
        public void LoadServiceOnly(ServiceInfo info)
        {
            // Unlike SetCurrentService, this leaves EntryPage untouched.
            ClientServiceManager.CurrentItem.Service = info;
            ClientServiceManager.NotifyCurrentServiceChanged();
        }

        /// <summary>
        /// Returns true only when an entry page exists and the service is not expired, and the
        /// statistic counter is bumped before the page loads. An expired service shows the disabled
        /// page and returns false. A service with no entry page loads nothing and returns false.
        /// </summary>
        public bool LoadService(ServiceInfo info)
        {
            Logger.DebugFormat("Загрузка сервиса {0}", info);

            SetCurrentService(info);

            // The service's own parameter, not the item's entry page, which SetCurrentService
            // leaves at an earlier service's page when this one has none.
            var entryPage = ServiceParametersProvider.GetValue<string>(info.Service.ServiceID, "EntryPage");
            if (entryPage != null)
            {
                if (GetServiceStatus(info) == ServiceStatus.Activated)
                {
                    StatisticAccounter.Add(StatisticTypes.OpenedServiceCount, info.Service.ServiceID);

                    UIManager.LoadPage(entryPage);

                    return true;
                }
                else
                {
                    UIManager.LoadServiceDisabledPage();
                }
            }

            return false;
        }

        public void LoadService(int serviceID, bool clearServiceContext = true)
        {
            // Clearing rebuilds the list around the placeholder entry, so the loaded service is
            // written onto that fresh item instead of the previous customer's entry.
            if (clearServiceContext)
            {
                ClearContext();
            }
            
            var info = ServiceInfoProvider.GetServiceInfo(serviceID);
            if (info != null)
            {
                LoadService(info);
            }
            else
            {
                Logger.InfoFormat("Сервис (serviceID = '{0}') не найден.", serviceID);
            }
        }

        public ServiceStatus GetServiceStatus(ServiceInfo serviceInfo)
        {
            // A null serviceInfo falls back to service ID 0 for the parameter lookup.
            var serviceId = 0;
            if (serviceInfo != null)
            {
                serviceId = serviceInfo.Service.ServiceID;
            }

            // Expired only when the value is present, parses as a date and lies before local now;
            // a missing or unparseable value counts as Activated. For example, yesterday's date
            // gives Expired, while plain text gives Activated.
            var expirationRaw = ServiceParametersProvider.GetValue<string>(serviceId, "ExpirationDate");

            DateTime expiration;
            
            if (!string.IsNullOrEmpty(expirationRaw) &&
                DateTime.TryParse(expirationRaw, out expiration) &&
                expiration < DateTime.Now)
            {
                // сервис больше не обслуживается
                return ServiceStatus.Expired;
            }
            
            return ServiceStatus.Activated;
        }

        public void AddChangeService(IClientService variable)
        {
            // The flag is raised before the null check. It stays on for a real change service and
            // is dropped again in the else branch.
            IsMultiService = true;
            if (variable != null)
            {
                Logger.InfoFormat("Добавлен сервис для сдачи {0}", variable);

                // The entry is tagged as paid from the change cash unit, then appended, which also
                // makes it the current item. After that the held bill is stacked.
                variable.PaymentSource = PaymentSource.ChangeCashUnit;

                ClientServiceManager.AddVariable(variable);

                CashValidator.StackBill();
                UIManager.CloseDialog();

            }
            else
            {
                IsMultiService = false;
                Logger.InfoFormat("Сервис для сдачи пустой");

                // With no change service, the held bill goes back to the customer.
                CashValidator.ReturnBill();
            }
        }

        public void InvalidateLastService()
        {
            Logger.InfoFormat("Установка состояния последнего сервиса в 'не валиден'");

            // Marking the entry invalid makes RemoveInvalidServices drop it later.
            IClientService lastItem = ClientServiceManager.LastItem;
            if (lastItem == null)
            {
                Logger.Warn("Список сервисов пуст !");
                return;
            }

            lastItem.IsValid = false;
        }

        public string GetValidationPage()
        {
            return GetValidationPage(ClientServiceManager.CurrentItem);
        }

        /// <summary>
        /// Maps a known entry page to the page that shows the validated data. An empty result means
        /// no validation page applies.
        /// </summary>
        public string GetValidationPage(IClientService variable)
        {
            string entryPage = string.Empty;
            switch (variable.EntryPage)
            {
                case "Zalvetia/CredentialsEnter":
                    {
                        entryPage = "Zalvetia/ZalvetiaResult";
                    }
                    break;
                case "TicketsUA/TicketsUA_Enter_1":
                    {
                        entryPage = "TicketsUA/Summary";
                    }
                    break;
                case "Drarelin/DrarelinEnter":
                    {
                        entryPage = "Drarelin/DrarelinValidationInfo";
                    }
                    break;
                case "DrarelinInternational/DrarelinEnter":
                    {
                        entryPage = "Drarelin/DrarelinValidationInfo";
                    }
                    break;
                case "AlviLio/Start":
                    {
                        entryPage = "AlviLio/DataEnter";
                    }
                    break;
                case "DrarelinBlock/DrarelinBlockEnter":
                    {
                        entryPage = "DrarelinBlock/DrarelinBlockValidationInfo";
                    }
                    break;
                case "SydaRen/SydaRenEnter":
                    {
                        entryPage = "SydaRen/CountersEnter";
                    }
                    break;
                case "BratavexTickets/Enter":
                    {
                        entryPage = "BratavexTickets/Summary";
                    }
                    break;
                case "BratavexPlaceTickets/Enter":
                    {
                        entryPage = "BratavexPlaceTickets/Summary";
                    }
                    break;
                case "BratavexUni/Enter":
                    {
                        entryPage = "BratavexTickets/Summary";
                    }
                    break;
                default:
                    // Unknown entry pages fall back to checks on the item's variables, tried in
                    // order so that the first match wins. For example, an item holding both
                    // counters_input_xml and products gets the counters page.
                    if (variable.HasVariable("counters_input_xml"))
                    {
                        entryPage = "AlviLio/DataEnter";
                    }
                    else if (variable.HasNotNullVariable("utilities_input_xml"))
                    {
                        entryPage = "Utilities/CounterList";
                    }
                    else if (variable.HasNotNullVariable("products"))
                    {
                        entryPage = "MiddlewarePages/ProductList";
                    }
                    else if (variable.HasNotNullVariable("amountenter"))
                    {
                        bool isAmountEnter;
                        // An amountenter value that is false or does not parse leaves the result
                        // empty. Because of the else-if chain, the family checks below are then
                        // skipped. For example, "True" yields the amount page, while "no" yields
                        // an empty string.
                        if (Boolean.TryParse(variable["amountenter"].ToString(), out isAmountEnter))
                        {
                            if (isAmountEnter)
                            {
                                entryPage = "MiddlewarePages/ServiceMoneyAmountEnter";
                                // Leaves the switch early; this has the same effect as reaching
                                // the break at the end of the default case.
                                break;
                            }
                        }
                    }
                    else if (variable.HasVariable("familnyj_payment_amount"))
                    {
                        entryPage = "MultiplyServices/FamilnyjBalanceValidationInfo";
                    }
                    else if (variable.HasVariable("old_counter_value") ||
                             variable.HasVariable("familnyj_old_counter_value"))
                    {
                        entryPage = "MultiplyServices/FamilnyjCountersValidationInfo";
                    }
                    else if (variable.HasVariable("familnyj_message"))
                    {
                        entryPage = "MultiplyServices/FamilnyjValidationInfo";
                    }
                    break;
            }
            return entryPage;
        }

        /// <summary>
        /// Нужно для того, чтобы можно было вносить деньги на мульти-платежи свой за кнопкой оплатить
        /// </summary>
        public bool IsMultiService { get; set; }
        public bool IsTemplate { get; set; }


        #endregion

        #region Загрузка сервиса

        /// <summary>
        /// The return value only says whether the identity matched. It does not show whether
        /// LoadService actually opened a page.
        /// </summary>
        public bool LoadServiceByIdentity(string identity)
        {
            Logger.InfoFormat("Загружаем сервис с Identity = {0}", identity);

            var info = ServiceInfoProvider.ServiceByIdentity(identity);
            if (info != null)
            {
                LoadService(info);
                Logger.InfoFormat("Cервис {0} загружен", info.Service.ServiceName);
            }
            else
            {
                Logger.InfoFormat("Сервис с Identity = {0} не найден", identity);
            }

            return info != null;
        }

        public void LoadServiceButton(int id)
        {
            // The services page is loaded before the button's view is opened; an unknown button ID
            // is logged as an error and nothing is shown.
            ButtonInfo info = ServiceInfoProvider.GetButtonInfo(id);
            if (info != null)
            {
                UIManager.LoadServicesPage();
                UIManager.OpenButtonView(info);
            }
            else
            {
                Logger.ErrorFormat("Кнопка с ID={0} не найдена", id);
            }
        }

        #endregion

        #region Загрузка страниц и подгрупп

        public void LoadGroup(int groupId)
        {
            UIManager.LoadGroup(groupId);
        }

        public bool RemoveInvalidServices()
        {
            var manager = ClientServiceManager;
            // Убираем состояние с сервисом из одного параметра
            if (manager.IsDefaultState)
                return false;
            // Убираем неверифицированные сервисы

            for (var i = manager.ClientServices.Count - 1; i >= 0; i--)
            {
                var variable = manager.ClientServices[i];
                if (variable.IsValid) continue;

                Logger.InfoFormat("Сервис #{0}. Реквизиты = {1}. Не помечен как успешно прошедший валидацию, удаляем его из списка выбранных на оплату", variable.ServiceId, variable.PropsStr);
                manager.RemoveVariable(variable);
            }

            // если список пуст, то перекидываем на главную и конец
            // (removing the last entry puts the placeholder back, so an empty list reads as the
            // default state)
            if (manager.IsDefaultState)
            {
                UIManager.LoadStartPage();
                return false;
            }

            // True tells the caller that entries remain to be paid.
            return true;
        }

        #endregion

        #region Платежи


        public INCPContext NCPContext
        {
            get { return _ncpContext; }
        }
        /// <summary>
        /// Created once per context and reset in Clear, never replaced.
        /// </summary>
        readonly NCPContext _ncpContext = new NCPContext();


        public PaymentMethod PayMethod
        {
            // в зависимости от количества параметров нужно устанавливать наличные
            get
            {
                // Reports Cash unless the NCP context is active and the list holds exactly one
                // entry. For example, two entries with an active context still read as Cash, even
                // right after the setter stored another method.
                if (!NCPContext.IsContextActive || ClientServiceManager.ClientServices.Count != 1)
                {
                    return PaymentMethod.Cash;
                }

                return NCPContext.PayMethod;
            }

            set
            {
                // The value is stored in the context and stamped on every current entry, but the
                // getter may still report Cash.
                _ncpContext.PayMethod = value;
                foreach (IClientService variable in ClientServiceManager.ClientServices)
                {
                    variable.PaymentMethod = value;
                }
            }
        }

        public void EnsureCorrectPaymentMethod()
        {
            // Re-applies the effective method, so entries stamped earlier by the setter match the
            // current one-entry rule; with several entries every entry becomes Cash.
            var paymentMethod = PayMethod;

            foreach (var variable in ClientServiceManager.ClientServices)
            {
                variable.PaymentMethod = paymentMethod;
            }
        }

        #endregion

        #region Удаление переменных

        static readonly ILog Logger = LogManager.GetLogger("ClientServiceContext");

        public void Clear()
        {
            IsMultiService = false;
            IsTemplate = false;
            #region Ненужные специфичные для проекта режимы работы

            _ncpContext.Clear();

            #endregion

            Logger.Info("Очистка листа всех сервисов");
            ClientServiceManager.Clear();
            // The payments receiver is cleared on a thread-pool thread, so that work may still be
            // running after Clear returns.
            ThreadPool.QueueUserWorkItem(o => PaymentsReceiver.ClearAllImportantVars());
        }

        /// <summary>
        /// Full reset between customers: it runs Clear and also closes any kiosk locks left open,
        /// and the number closed is logged only when it is positive.
        /// </summary>
        public void ClearContext()
        {
            Clear();

            var closedLockCount = KioskLockManager.CloseAllKioskLocks();
            if (closedLockCount > 0)
            {
                Logger.InfoFormat("Закрыто {0} ранее открытых блокировок", closedLockCount);
            }
        }

        public void ClearLastServiceValidation()
        {
            Logger.InfoFormat("Установка состояния последнего сервиса в не валиден");

            // Does the same as InvalidateLastService: the last entry is marked for removal by
            // RemoveInvalidServices.
            var lastItem = ClientServiceManager.LastItem;
            if (lastItem == null)
            {
                Logger.Warn("Список сервисов пуст !");
                return;
            }
            lastItem.IsValid = false;
        }

        public PaymentMethod[] AvailablePaymentMethods
        {
            get
            {
                var services = ClientServiceManager.ClientServices;
                // If any entry has a null method set, the result is empty.
                if (services.Any(o => o.AvailablePaymentMethods == null))
                    return new PaymentMethod[0];

                // Starts from the current item's set and intersects every entry's set in turn, so
                // the current item is also intersected with itself. For example, {Cash, Card} and
                // {Cash} give {Cash}.
                return services
                    .Aggregate(ClientServiceManager.CurrentItem.AvailablePaymentMethods,
                               (current, clientService) => current.Intersect(clientService.AvailablePaymentMethods)).ToArray();
            }
        }

        #endregion
    }
}
