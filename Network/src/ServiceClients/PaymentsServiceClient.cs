/*
 * The kiosk's client of the terminal server's payments service: payments, cassettes,
 * notifications, online validation and the ping of the connection check.
 * Each call goes to the channel of the first address that accepted a connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.UpdatesService;
using Network.ServiceClients.Base;

namespace Network.ServiceClients
{
    public class PaymentsServiceClient : MultiAddressTerminalDbClient<IPaymentsService>, IPaymentsService
    {
        public PaymentsServiceClient(string reserveUrl, X509Certificate2 certificate)
            : base(ServiceTypes.PaymentsService, new Uri(reserveUrl), certificate)
        {
        }

        public void DeliveryPayment(Payment payment)
        {
            Client.DeliveryPayment(payment);
        }

        public void DeliveryPaymentZip(byte[] payment)
        {
            Client.DeliveryPaymentZip(payment);
        }

        public void OpenCassette(Cassette cassette)
        {
            Client.OpenCassette(cassette);
        }

        public void CloseCassette(Cassette cassette)
        {
            Client.CloseCassette(cassette);
        }

        [Obsolete]
        public StringDictionary Validate(int serviceId, StringDictionary props)
        {
            return Client.Validate(serviceId, props);
        }

        public byte[] ValidateExZip(byte[] inValidateArgs)
        {
            return Client.ValidateExZip(inValidateArgs);
        }

        public byte[] GetPaymentZip(long payId)
        {
            return Client.GetPaymentZip(payId);
        }

        public ServiceParameters GetServiceParameters(int servId)
        {
            return Client.GetServiceParameters(servId);
        }

        public int SavePaymentBatch(PaymentBatch paymentBatch, List<Payment> payments)
        {
            return Client.SavePaymentBatch(paymentBatch, payments);
        }

        public List<Payment> GetPaymentBatch(int paymentBatchId)
        {
            return Client.GetPaymentBatch(paymentBatchId);
        }

        public OutStartNcpArgs StartNcp(InStartNcpArgs inArgs)
        {
            return Client.StartNcp(inArgs);
        }

        public OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs)
        {
            return Client.ConfirmNcp(inArgs);
        }

        public void Ping()
        {
            Client.Ping();
        }

        public string GetBankNameByMfo(string bankMfo)
        {
            return Client.GetBankNameByMfo(bankMfo);
        }

        public List<ServiceForTerminalPayment> GetServicesForTerminalPayment()
        {
            return Client.GetServicesForTerminalPayment();
        }

        public void DisableCurrentCertificate()
        {
            Client.DisableCurrentCertificate();
        }

        public void SendPaymentNotification(PaymentNotification notification)
        {
            Client.SendPaymentNotification(notification);
        }

        public string GetEncashmentCheck(long cassetteId)
        {
            return Client.GetEncashmentCheck(cassetteId);
        }
    }
}
