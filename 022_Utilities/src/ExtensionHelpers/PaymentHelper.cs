/*
 * Payment data carried over to a client service: the "name=value;" properties a payment or a
 * product holds become the service's requisites, so they are sent again with its payment.
 */
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService;

namespace Utilities.ExtensionHelpers
{
    public static class PaymentHelper
    {
        /// <summary>
        /// Properties are read as Payment.Properties are: %3B and %3D in values become ';' and '='.
        /// </summary>
        public static void FillServiceVariable(this IClientService service, string properties)
        {
            foreach (var property in new Payment { Properties = properties }.GetParameterDictionary())
            {
                service[property.Key, VariableType.Requisite] = property.Value;
            }
        }
    }
}
