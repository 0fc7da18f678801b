/*
 * Loads every payment recorded under a given parent payment and maps each row onto a Payment
 * object, with the latest closing time first. The list is built fresh on each call and returned
 * even when empty, so callers get an empty list rather than null when the parent has no children.
 * Column reads go through DBValueHelper.SafeValue, with nullable target types for columns such as
 * parent_pay_id, status_code_id, ncp_id and comm_id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region IDBPaymentManager Members

        public IList<Payment> GetChildPayments( Int64 parentPayId )
        {
            List<Payment> childPayments = new List<Payment>();
            using( SQLiteCommand command = new SQLiteCommand( "SELECT * " +
                                                    "FROM PAYMENTS " +
                                                    "WHERE parent_pay_id = @parent_pay_id " +
                                                    "ORDER BY time_closed DESC", Connection ) )
            {
                // The parent id is bound as an Int64 parameter, the same type pay_id is read as
                // below.
                command.Parameters.Add( "@parent_pay_id", DbType.Int64 );
                command.Parameters["@parent_pay_id"].Value = parentPayId;
                using( SQLiteDataReader reader = command.ExecuteReader() )
                {
                    if( reader.HasRows )
                    {
                        while( reader.Read() )
                        {
                            Payment payment = new Payment();
                            // Each column is read by name, so the column order in PAYMENTS does
                            // not matter, but renaming a column breaks this mapping.
                            payment.PayID = DBValueHelper.SafeValue<Int64>( reader, "pay_id" );
                            payment.ParentPayID = DBValueHelper.SafeValue<Int64?>( reader, "parent_pay_id" );
                            payment.PayMethodID = DBValueHelper.SafeValue<int>( reader, "pay_method_id" );
                            payment.ServiceID = DBValueHelper.SafeValue<int>( reader, "serv_id" );
                            payment.Properties = DBValueHelper.SafeValue<string>( reader, "properties" );
                            payment.CashAmount = DBValueHelper.SafeValue<decimal>( reader, "cash_amount" );
                            payment.PayAmount = DBValueHelper.SafeValue<decimal>( reader, "pay_amount" );
                            payment.CommAmount = DBValueHelper.SafeValue<decimal>( reader, "comm_amount" );
                            payment.TimeOpened = DBValueHelper.SafeValue<DateTime>( reader, "time_opened" );
                            payment.TimeClosed = DBValueHelper.SafeValue<DateTime>( reader, "time_closed" );
                            payment.StatusCodeId = DBValueHelper.SafeValue<int?>( reader, "status_code_id" );
                            payment.PayDesc = DBValueHelper.SafeValue<string>( reader, "pay_desc" );
                            payment.NcpId = DBValueHelper.SafeValue<int?>( reader, "ncp_id" );
                            payment.CommId = DBValueHelper.SafeValue<int?>( reader, "comm_id" );
                            payment.PaymentSource = DBValueHelper.SafeValue<PaymentSource>( reader, "source_type" );

                            childPayments.Add( payment );
                        }
                    }
                }
            }
            return childPayments;
        }

        #endregion
    }
}
