/*
 * Stores payments with their bills, parameters and notifications, and tracks which of them have
 * been sent. Payments can have a parent, and GetChildPayments reads the children back. OpenPayment
 * and AddPaymentBill return an SQLiteTransaction, and they and ClosePayment also accept one. A
 * caller can therefore run opening, bill recording and closing inside one transaction.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBPaymentManager
    {
        Payment GetLastPayment();
        Payment GetPayment(long payId);
        Payment PaymentToSend(string failedPaymentsId);
        string GetPaymentCheck(long payId);

        /// <summary>
        /// parentPayId and transaction both default to null, so callers may omit either one.
        /// </summary>
        SQLiteTransaction OpenPayment(IClientService service, long? parentPayId = null, SQLiteTransaction transaction = null);
        void InsertPaymentParam(long payId, string paramName, string paramValue);
        void ClosePayment(long payId, int? statusCodeId = null, string payDesc = null,
                                     SQLiteTransaction transaction = null);
        void ClosePayment(IClientService service, SQLiteTransaction transaction);
        void ChangePayment(long paiId, int newServiceId, string properties, decimal payment, decimal commision);

        int NotSendPaymentsCount { get; }
        void MarkPaymentAsSent(long payId);
        int CloseAllPayments();
        int BindAllNullCassettePaymentsToLastCassette(long cassId);

        /// <summary>
        /// unsuccessfulTries and fake are optional and pass null and false when omitted, and the
        /// transaction given may be returned for the next call.
        /// </summary>
        SQLiteTransaction AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId, int denomination, decimal cashAmount,
                                        decimal payAmount, decimal commAmount, int? unsuccessfulTries = null, bool fake = false);

        void CreatePaymentNotification(PaymentNotification notification);
        PaymentNotification NotificationToSend();
        void MarkPaymentNotificationAsSent(long payId);
        int NotSendPaymentNotificationCount { get; }

        IList<Payment> GetChildPayments(long parentPayId);
    }
}
