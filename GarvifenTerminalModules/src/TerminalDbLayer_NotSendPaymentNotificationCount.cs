/*
 * Counts the notification rows whose time_sent is still NULL, meaning
 * MarkPaymentNotificationAsSent has not stamped them yet, without taking the write lock.
 */
using System;
using System.Data.SQLite;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region IDBPaymentManager Members

        public int NotSendPaymentNotificationCount
        {
            get
            {
                int notSendCount = 0;
                using( SQLiteCommand command = new SQLiteCommand(
                    "SELECT COUNT(1) as count " +
                    "FROM PAYMENT_NOTIFICATION " +
                    "WHERE time_sent IS NULL",
                    Connection ) )
                {
                    // COUNT returns one row even for an empty table, so no rows gives 0; a null
                    // scalar also leaves the result at 0.
                    Object countObject = command.ExecuteScalar();
                    if( countObject != null )
                    {
                        notSendCount = Convert.ToInt32( countObject );
                    }
                }
                return notSendCount;
            }
        }

        #endregion
    }
}
