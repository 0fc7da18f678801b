/*
 * Reopens the database connection: under connectionLocker it disposes the current connection,
 * builds a new one from connectionString and opens it, and logs only the message if that fails.
 */
using System;
using System.Data.SQLite;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region IRestoreDatabasePassword Members

        public void RestoreDatabasePassword()
        {
            lock( connectionLocker )
            {
                if( Connection != null )
                {
                    Connection.Dispose();
                    // The field is cleared so the following null check creates a fresh connection.
                    connection = null;
                }
                if( connection == null )
                {
                    try
                    {
                        connection = new SQLiteConnection( connectionString );
                        connection.Open();
                    }
                    catch( Exception ex )
                    {
                        Logger.Error( ex.Message );
                    }
                }
            }
        }

        #endregion
    }
}
