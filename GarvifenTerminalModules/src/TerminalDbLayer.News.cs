/*
 * Caches news items in a local table that is replaced wholesale on each update. UpdateNews clears
 * the table and inserts every item in one transaction under the write lock. The News getter reads
 * all rows back under the same lock, builds BigmirNews objects with category and text, and hands out
 * only the texts.
 */
namespace Garvifen.Terminal.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using Common.BusinessObjects;

    partial class TerminalDbLayer
    {
        private const string SelectSqlNews = "SELECT * FROM BIGMIR_NEWS";
        private const string DeleteSqlNews = "DELETE FROM BIGMIR_NEWS";

        private const string InsertSqlNews =
            @"INSERT INTO BIGMIR_NEWS (news_category, news_text) VALUES (@news_category, @news_text)";

        #region TerminalDbLayer Members

        public List<string> News
        {
            get
            {
                // Rows are first turned into BigmirNews objects; the category is read but dropped
                // when the result is projected to plain strings below.
                List<BigmirNews> newsList = new List<BigmirNews>();
                lock( locker )
                using( SQLiteCommand command = new SQLiteCommand( SelectSqlNews, Connection ) )
                {
                    using( SQLiteDataReader reader = command.ExecuteReader() )
                    {
                        if( reader.HasRows )
                        {
                            while( reader.Read() )
                            {
                                BigmirNews newsItem = new BigmirNews();
                                newsItem.CategoryName = reader.GetString( reader.GetOrdinal( "news_category" ) );
                                newsItem.NewsText = reader.GetString( reader.GetOrdinal( "news_text" ) );
                                newsList.Add( newsItem );
                            }
                        }
                    }
                }
                // The list is pre-sized to the item count, and the texts keep the order the reader
                // returned them in, one string per row.
                var result = new List<string>( newsList.Count );
                result.AddRange( newsList.Select( item => item.NewsText ) );
                return result;
            }
        }

        public void UpdateNews( IList<BigmirNews> news )
        {
            lock( locker )
            {
                // A null collection changes nothing; an empty one clears all stored news.
                if( news == null )
                {
                    return;
                }
                // An exception during any insert skips Commit, so disposing the transaction rolls
                // back and the previous news set remains.
                using( SQLiteTransaction transaction = Connection.BeginTransaction() )
                {
                    using( SQLiteCommand deleteCommand = new SQLiteCommand( DeleteSqlNews, Connection, transaction ) )
                    {
                        deleteCommand.ExecuteNonQuery();
                    }
                    foreach( BigmirNews newsItem in news )
                    {
                        using( var insertCommand = new SQLiteCommand( InsertSqlNews, Connection, transaction ) )
                        {
                            insertCommand.Parameters.Add( "@news_category", DbType.String );
                            // A null or empty category or text is stored as an empty string, so
                            // the getter's GetString calls find text instead of NULL.
                            insertCommand.Parameters["@news_category"].Value =
                                String.IsNullOrEmpty( newsItem.CategoryName ) ? String.Empty : newsItem.CategoryName;

                            insertCommand.Parameters.Add( "@news_text", DbType.String );
                            insertCommand.Parameters["@news_text"].Value =
                                string.IsNullOrEmpty( newsItem.NewsText ) ? String.Empty : newsItem.NewsText;

                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        #endregion
    }
}
