/*
 * Stamps a payment's notification row as sent, under the write lock, so it stops counting toward
 * the unsent total read elsewhere in this class.
 */
namespace Garvifen.Terminal.Modules
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using Interfaces.DB;

    partial class TerminalDbLayer
    {
        #region TerminalDbLayer Members

        public void MarkPaymentNotificationAsSent( Int64 payId )
        {
            lock( locker )
            {
                // SQLite's 'now' is UTC and %f keeps milliseconds; a pay_id with no matching row
                // updates nothing and raises no error.
                using( SQLiteCommand command = new SQLiteCommand( "UPDATE PAYMENT_NOTIFICATION " +
                                                                "SET time_sent = strftime('%Y-%m-%d %H:%M:%f', 'now') " +
                                                                "WHERE (pay_id = @pay_id)", Connection ) )
                {
                    command.Parameters.Add( "@pay_id", DbType.Int64 );
                    command.Parameters["@pay_id"].Value = payId;
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
