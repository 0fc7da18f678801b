/*
 * Keeps the advertising playlist as a table of file names that is always replaced as a whole.
 * UpdatePlayList deletes every row and inserts the new names inside one transaction under the
 * write lock, while PlayListFilesCount and PlayListFiles read the table under the same lock.
 */
namespace Garvifen.Terminal.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;

    partial class TerminalDbLayer
    {
        private const string SelectCountSqlPlayList = "SELECT COUNT(*) as count FROM PLAYLIST";
        private const string SelectSqlPlayList = "SELECT * FROM PLAYLIST";
        private const string DeleteSqlPlayList = "DELETE FROM PLAYLIST";

        private const string InsertSqlPlayList =
            "INSERT INTO PLAYLIST (file_name) VALUES (@file_name)";

        #region TerminalDbLayer Members

        public int PlayListFilesCount
        {
            get
            {
                var result = 0;
                lock( locker )
                using( var command = new SQLiteCommand( SelectCountSqlPlayList, Connection ) )
                {
                    using( var reader = command.ExecuteReader() )
                    {
                        if( reader.HasRows )
                        {
                            // COUNT(*) always yields one row, so this single Read positions on it;
                            // an empty table gives 0.
                            reader.Read();
                            result = DBValueHelper.SafeValue<int>( reader, "count" );
                        }
                    }
                }
                return result;
            }
        }

        public void UpdatePlayList( List<string> playList )
        {
            lock( locker )
            {
                // A null list leaves the stored playlist untouched, whereas an empty list clears
                // it.
                if( playList == null )
                {
                    return;
                }
                // If any insert throws, Commit is skipped and disposing the transaction rolls it
                // back, so the previous playlist stays in place.
                using( var transaction = Connection.BeginTransaction() )
                {
                    using( var deleteCommand = new SQLiteCommand( DeleteSqlPlayList, Connection, transaction ) )
                    {
                        deleteCommand.ExecuteNonQuery();
                    }
                    foreach( var item in playList )
                    {
                        // A fresh command with its own parameter is created for each file name.
                        using( var insertCommand = new SQLiteCommand( InsertSqlPlayList, Connection, transaction ) )
                        {
                            insertCommand.Parameters.Add( "@file_name", DbType.String );
                            insertCommand.Parameters["@file_name"].Value = item;

                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        public List<string> PlayListFiles
        {
            get
            {
                var result = new List<string>();
                // The SELECT has no ORDER BY, so the list order is whatever SQLite returns and is
                // not guaranteed to match the order passed to UpdatePlayList.
                lock( locker )
                using( var command = new SQLiteCommand( SelectSqlPlayList, Connection ) )
                {
                    using( var reader = command.ExecuteReader() )
                    {
                        if( reader.HasRows )
                        {
                            while( reader.Read() )
                            {
                                var value = reader.GetString( reader.GetOrdinal( "file_name" ) );
                                result.Add( value );
                            }
                        }
                    }
                }
                return result;
            }
        }

        #endregion
    }
}
