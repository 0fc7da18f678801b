/*
 * Reads stored payments from PAYMENTS: either the most recently closed one or one chosen by
 * pay_id. Both methods map the same fifteen columns into a Payment in the same way and return null
 * when no row matches. A column that is added or renamed must therefore be changed in both
 * mappings.
 */
using System;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region DBmanager

        #region Инфо о платеже

        /// <summary>
        /// Возвращает последний совершенный платеж по дате закрытия
        /// </summary>
        /// <returns></returns>
        public Payment GetLastPayment()
        {
            // Rows are sorted by time_closed descending with LIMIT 1. SQLite sorts NULL lowest, so
            // payments with no close time come last, and among equal close times it is undefined
            // which row wins. An empty table gives null.
            Payment payment = null;
            const string sql = @"SELECT * FROM PAYMENTS
                                 ORDER BY time_closed DESC
                                 LIMIT 1";
            using (var command = new SQLiteCommand(sql, Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    // HasRows followed by a single Read takes only the first row.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // parent_pay_id, status_code_id, ncp_id and comm_id are read as nullable
                        // types, and the other columns as plain values.
                        payment = new Payment
                        {
                            PayID = reader.SafeValue<long>("pay_id"),
                            ParentPayID = reader.SafeValue<long?>("parent_pay_id"),
                            PayMethodID = reader.SafeValue<int>("pay_method_id"),
                            ServiceID = reader.SafeValue<int>("serv_id"),
                            Properties = reader.SafeValue<string>("properties"),
                            CashAmount = reader.SafeValue<decimal>("cash_amount"),
                            PayAmount = reader.SafeValue<decimal>("pay_amount"),
                            CommAmount = reader.SafeValue<decimal>("comm_amount"),
                            TimeOpened = reader.SafeValue<DateTime>("time_opened"),
                            TimeClosed = reader.SafeValue<DateTime>("time_closed"),
                            StatusCodeId = reader.SafeValue<int?>("status_code_id"),
                            PayDesc = reader.SafeValue<string>("pay_desc"),
                            NcpId = reader.SafeValue<int?>("ncp_id"),
                            CommId = reader.SafeValue<int?>("comm_id"),
                            PaymentSource = reader.SafeValue<PaymentSource>("source_type"),
                        };
                    }
                }
            }
            return payment;
        }

        public Payment GetPayment(long payId)
        {
            // pay_id is bound as a parameter, and an id with no row gives null.
            Payment payment = null;
            string sql = @"SELECT * FROM PAYMENTS WHERE pay_id = @pay_id";
            using (var command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.AddWithValue("@pay_id", payId);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // The mapping matches GetLastPayment field for field.
                        payment = new Payment
                        {
                            PayID = reader.SafeValue<long>("pay_id"),
                            ParentPayID = reader.SafeValue<long?>("parent_pay_id"),
                            PayMethodID = reader.SafeValue<int>("pay_method_id"),
                            ServiceID = reader.SafeValue<int>("serv_id"),
                            Properties = reader.SafeValue<string>("properties"),
                            CashAmount = reader.SafeValue<decimal>("cash_amount"),
                            PayAmount = reader.SafeValue<decimal>("pay_amount"),
                            CommAmount = reader.SafeValue<decimal>("comm_amount"),
                            TimeOpened = reader.SafeValue<DateTime>("time_opened"),
                            TimeClosed = reader.SafeValue<DateTime>("time_closed"),
                            StatusCodeId = reader.SafeValue<int?>("status_code_id"),
                            PayDesc = reader.SafeValue<string>("pay_desc"),
                            NcpId = reader.SafeValue<int?>("ncp_id"),
                            CommId = reader.SafeValue<int?>("comm_id"),
                            PaymentSource = reader.SafeValue<PaymentSource>("source_type"),
                        };
                    }
                }
            }
            return payment;
        }

        #endregion

        #endregion
    }
}
