// The client parts over the real database, joined as DependencyConfigurator joins them: the one
// layer behind the database interfaces, services stored as the server sends them, and the
// registrations a test makes put back afterwards.
using System;
using System.Collections.Generic;
using System.Linq;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Repositories.Dictionary;
using Tests.Database;
using Utilities;

namespace Tests.ClientServices
{
    public abstract class KioskTest : DatabaseTest, IDisposable
    {
        private readonly List<Action> restore = new List<Action>();

        protected KioskTest()
        {
            Register<IDBServiceManager>(Db);
            Register<IDBLanguageManager>(Db);
            Register<IDBBannerManager>(Db);
            Register<IDBStatisticManager>(Db);
            Register<IDBKioskLockManager>(Db);
            Register<IDBKioskData>(Db);
        }

        protected void Register<T>(T value)
        {
            var old = DependencyManager.Resolve<T>();
            restore.Add(() => DependencyManager.RegisterDependency(old));
            DependencyManager.RegisterDependency(value);
        }

        protected void Register<T>(Func<T> factory)
        {
            var old = DependencyManager.Resolve<T>();
            restore.Add(() => DependencyManager.RegisterDependency(old));
            DependencyManager.RegisterDependency(factory);
        }

        /// <summary>
        /// The customer's session as DependencyConfigurator registers it: the basket, its context,
        /// the current service and the service dictionary over the database.
        /// </summary>
        internal XmlServiceDictionary RegisterSession(ClientServiceManager manager, ClientServiceContext context)
        {
            var dictionary = new XmlServiceDictionary();
            Register<IClientServiceManager>(manager);
            Register<IClientServiceContext>(context);
            Register<IClientService>(() => manager.CurrentItem);
            Register<IServiceDictionary>(dictionary);
            Register<IServiceParametersProvider>(dictionary);
            return dictionary;
        }

        protected static Commission Fee(PaymentMethod method, decimal rate, decimal sum = 0)
        {
            return new Commission { PaymentMethod = method, CommissionRate = rate, CommissionSum = sum };
        }

        /// <summary>
        /// A page parameter; with a parent it belongs to the group that parameter names.
        /// </summary>
        protected static ServicePageParam Param(int id, string name, string value, int? parent = null)
        {
            return new ServicePageParam { PageParamId = id, PageParamName = name, VarcharValue = value, ParentPageParamId = parent };
        }

        /// <summary>
        /// An active service as the server sends it, with its fees and page parameters.
        /// </summary>
        protected static ServiceInfo NewService(int id, decimal? payMin, decimal? payMax, Commission[] fees, params ServicePageParam[] parameters)
        {
            return new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = id,
                    ServiceName = "Service " + id,
                    PayMin = payMin,
                    PayMax = payMax,
                    Activated = true,
                    Provider = new Provider { ProviderID = 1 },
                    ServicesGroup = new ServicesGroup { GroupID = 1 },
                    Currency = new Currency { CurrencyID = 980, CurrencyShortName = "грн" },
                    ServiceParams = parameters.ToList()
                },
                PayCommissions = fees.Select(o => { o.ServiceID = id; return o; }).ToList()
            };
        }

        /// <summary>
        /// Stores the service and reads it back.
        /// </summary>
        protected ServiceInfo SaveService(int id, decimal? payMin, decimal? payMax, Commission[] fees, params ServicePageParam[] parameters)
        {
            Db.UpdateServicesInfo(NewService(id, payMin, payMax, fees, parameters), "hash");
            return Db.GetServiceInfo(id);
        }

        public new void Dispose()
        {
            restore.Reverse();
            restore.ForEach(o => o());
            base.Dispose();
        }
    }
}
