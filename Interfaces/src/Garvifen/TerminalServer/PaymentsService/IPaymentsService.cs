/*
 * WCF contract for payment traffic between a kiosk and the server: delivering payments, opening
 * and closing cassettes, validating input, saving and reading payment batches, and looking up
 * services and banks. Several operations come in pairs, one with typed objects and one with a byte
 * array whose layout this contract does not describe. Every operation declares
 * PaymentsServiceException as its typed fault. Operations such as GetServicesForTerminalPayment
 * and DisableCurrentCertificate take no kiosk id, so which kiosk they concern is not carried in
 * their messages.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.UpdatesService;
using System.Collections.Specialized;

namespace Garvifen.TerminalServer.PaymentsService
{
    [ServiceContract(Namespace = "Garvifen.TerminalServer.PaymentsService")]
    public interface IPaymentsService : IDisposable
    {
        [OperationContract(Name = "DeliveryPayment")]
        [FaultContract(typeof(PaymentsServiceException))]
        void DeliveryPayment(Payment payment);

        [OperationContract(Name = "DeliveryPaymentZip")]
        [FaultContract(typeof(PaymentsServiceException))]
        void DeliveryPaymentZip(byte[] payment);

        [OperationContract(Name = "OpenCassette")]
        [FaultContract(typeof(PaymentsServiceException))]
        void OpenCassette(Cassette cassette);

        [OperationContract(Name = "CloseCassette")]
        [FaultContract(typeof(PaymentsServiceException))]
        void CloseCassette(Cassette cassette);

        /// <summary>
        /// Marked Obsolete, so callers get a compiler warning. StringDictionary stores keys in
        /// lowercase, so key case sent by the caller is not preserved.
        /// </summary>
        [OperationContract(Name = "Validate")]
        [FaultContract(typeof(PaymentsServiceException))]
        [Obsolete]
        StringDictionary Validate(int serviceId, StringDictionary props);

        /// <summary>
        /// Takes and returns byte arrays, so request and result are not typed by the contract.
        /// </summary>
        [OperationContract(Name = "ValidateExZip")]
        [FaultContract(typeof(PaymentsServiceException))]
        byte[] ValidateExZip(byte[] inValidateArgs);

        [OperationContract(Name = "GetPaymentZip")]
        [FaultContract(typeof(PaymentsServiceException))]
        byte[] GetPaymentZip(long payId);

        [OperationContract(Name = "GetServiceParameters")]
        [FaultContract(typeof(PaymentsServiceException))]
        ServiceParameters GetServiceParameters(int servId);

        /// <summary>
        /// Sends the batch header together with its payments in one call and gets an int back,
        /// which matches the id type GetPaymentBatch takes.
        /// </summary>
        [OperationContract(Name = "SavePaymentBatch")]
        [FaultContract(typeof(PaymentsServiceException))]
        int SavePaymentBatch(PaymentBatch paymentBatch, List<Payment> payments);

        [OperationContract(Name = "GetPaymentBatch")]
        [FaultContract(typeof(PaymentsServiceException))]
        List<Payment> GetPaymentBatch(int paymentBatchId);

        /// <summary>
        /// StartNcp and ConfirmNcp each take and return their own dedicated argument types.
        /// </summary>
        [OperationContract(Name = "StartNcp")]
        [FaultContract(typeof(PaymentsServiceException))]
        OutStartNcpArgs StartNcp(InStartNcpArgs inArgs);

        [OperationContract(Name = "ConfirmNcp")]
        [FaultContract(typeof(PaymentsServiceException))]
        OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs);

        /// <summary>
        /// Returns nothing and takes nothing, so a successful return only shows the service
        /// answered.
        /// </summary>
        [OperationContract(Name = "Ping")]
        [FaultContract(typeof(PaymentsServiceException))]
        void Ping();

        [OperationContract(Name = "GetBankNameByMfo")]
        [FaultContract(typeof(PaymentsServiceException))]
        string GetBankNameByMfo(string bankMfo);

        [OperationContract(Name = "GetServicesForTerminalPayment")]
        [FaultContract(typeof(PaymentsServiceException))]
        List<ServiceForTerminalPayment> GetServicesForTerminalPayment();

        [OperationContract(Name = "DisableCurrentCertificate")]
        [FaultContract(typeof(PaymentsServiceException))]
        void DisableCurrentCertificate();

        [OperationContract(Name = "SendPaymentNotification")]
        [FaultContract(typeof(PaymentsServiceException))]
        void SendPaymentNotification(PaymentNotification notification);

        /// <summary>
        /// Takes a long cassette id, unlike OpenCassette and CloseCassette, which take a whole
        /// Cassette.
        /// </summary>
        [OperationContract(Name = "GetEncashmentCheck")]
        [FaultContract(typeof(PaymentsServiceException))]
        string GetEncashmentCheck(long cassetteId);
        
    }
}
