/*
 * Holds the state of a customer session around services: the loaded service and its status, the
 * variables entered, the chosen payment method, and the manager for the list of services. Services
 * load by info, id, identity, button or group. The several Clear methods reset different parts of
 * that state.
 */
using Interfaces.ClientService.Data;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.ClientService
{
    public interface IClientServiceContext
    {
        /// <summary>
        /// AllVariables and UserVariables give the same proxy contract over two separate variable
        /// sets.
        /// </summary>
        IServiceVariableProxy AllVariables { get; }

        IServiceVariableProxy UserVariables { get; }

        IClientServiceManager ClientServiceManager { get; }

        int CurrentServiceID { get; }

        INCPContext NCPContext { get; }

        /// <summary>
        /// used when we need to display or save test or template to payments
        /// </summary>
        bool IsMultiService { get; set; }

        /// <summary>
        /// payment created as template, for tests when tests are made without ChecknNCP
        /// </summary>
        bool IsTemplate { get; set; }

        PaymentMethod PayMethod { get; set; }
        void EnsureCorrectPaymentMethod();


        ServiceStatus CurrentServiceStatus { get; }
        void ChangeUpService(int serviceID);

        bool LoadService(ServiceInfo info);
        /// <summary>
        /// loads payment requisites without any service validations
        /// </summary>
        /// <param name="info"></param>
        void LoadServiceOnly(ServiceInfo info);

        /// <summary>
        /// Unlike the ServiceInfo overload, this one returns nothing. clearServiceContext defaults
        /// to true, so a caller that omits it passes true.
        /// </summary>
        void LoadService(int serviceID, bool clearServiceContext = true);
        
        ServiceStatus GetServiceStatus(ServiceInfo serviceInfo);
        
        void AddChangeService(IClientService variable);
        void InvalidateLastService();
        string GetValidationPage();
        string GetValidationPage(IClientService variable);        
        bool LoadServiceByIdentity(string identity);
        void LoadServiceButton(int id);
        void LoadGroup(int groupId);

        bool RemoveInvalidServices();
        void Clear();
        void ClearContext();
        void ClearLastServiceValidation();

        PaymentMethod[] AvailablePaymentMethods {  get; }
    }
}
