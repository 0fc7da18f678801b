/*
 * Carries the properties of a payment ("name=value;" pairs, as Payment.Properties holds them) back
 * into a client service: as requisites, so that they go with the new payment again. Paying again
 * from an old payment starts its service afresh with those requisites and opens its entry page.
 */
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService;
using log4net;

namespace Dispatcher.Helpers
{
    public static class PaymentHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentHelper");

        /// <summary>
        ///     Переносит свойства платежа в переменные сервиса
        /// </summary>
        /// <param name="service">Сервис</param>
        /// <param name="properties">Свойства платежа</param>
        public static void FillServiceVariable(this IClientService service, string properties)
        {
            foreach (var property in new Payment { Properties = properties }.GetParameterDictionary())
            {
                service[property.Key, VariableType.Requisite] = property.Value;
            }
        }

        /// <summary>
        ///     Загружает сервис заново по старому платежу
        /// </summary>
        /// <param name="serviceId">Сервис платежа</param>
        /// <param name="properties">Свойства платежа</param>
        public static void LoadServiceFromPayment(int serviceId, string properties)
        {
            var serviceInfo = DBContext.ServiceManager.GetServiceInfo(serviceId);
            if (serviceInfo == null)
            {
                Logger.InfoFormat("Сервис (serviceID = '{0}') не найден.", serviceId);
                return;
            }

            // The previous customer's context goes first; the fresh item then takes the old
            // requisites before its entry page is built.
            UIDispatcher.ClearClientContext();
            ModuleContext.ClientServiceManager.CurrentItem.FillServiceVariable(properties);
            ModuleContext.ClientServiceContext.LoadService(serviceInfo);
        }
    }
}
