/*
 * Stores the weather forecast rows shown on the kiosk and replaces them as a whole.
 * UpdateBigmirWeather deletes all rows and writes each BigmirWeather item inside one transaction
 * under the write lock. The BigmirWeather getter reads every row back under the same lock and
 * rebuilds the objects field by field. The getter expects date, description and city to be
 * non-NULL, and the update method ensures this for the two text columns by writing empty strings.
 */
namespace Garvifen.Terminal.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using Common.BusinessObjects;

    partial class TerminalDbLayer
    {
        private const string SelectSqlWeather = "SELECT * FROM BIGMIR_WEATHER";
        private const string DeleteSqlWeather = "DELETE FROM BIGMIR_WEATHER";

        /// <summary>
        /// Parameter names mirror the column names one to one; adding a column means extending this
        /// statement, the parameter block in the update and the reader mapping together.
        /// </summary>
        private const string InsertSqlWeather =
            @"INSERT INTO BIGMIR_WEATHER (date, weather_type_id, weather_type_descr, city_name, temp_night, temp_day) 
                VALUES (@date, @weather_type_id, @weather_type_descr, @city_name, @temp_night, @temp_day)";

        #region TerminalDbLayer Members

        public List<BigmirWeather> BigmirWeather
        {
            get
            {
                // Returns an empty list, never null, when the table has no rows.
                var result = new List<BigmirWeather>();
                lock( locker )
                using( var command = new SQLiteCommand( SelectSqlWeather, Connection ) )
                {
                    using( var reader = command.ExecuteReader() )
                    {
                        if( reader.HasRows )
                        {
                            while( reader.Read() )
                            {
                                var item = new BigmirWeather();
                                // Date and the two text columns are read directly with typed
                                // getters, while the numeric columns go through
                                // DBValueHelper.SafeValue.
                                item.Date = reader.GetDateTime( reader.GetOrdinal( "date" ) );
                                item.WeatherTypeId = DBValueHelper.SafeValue<int>( reader, "weather_type_id" );
                                item.WeatherTypeDescr = reader.GetString( reader.GetOrdinal( "weather_type_descr" ) );
                                item.CityName = reader.GetString( reader.GetOrdinal( "city_name" ) );
                                item.TempNight = DBValueHelper.SafeValue<int>( reader, "temp_night" );
                                item.TempDay = DBValueHelper.SafeValue<int>( reader, "temp_day" );
                                result.Add( item );
                            }
                        }
                    }
                }
                return result;
            }
        }

        public void UpdateBigmirWeather( List<BigmirWeather> weathers )
        {
            lock( locker )
            {
                // Null input is ignored and keeps the old forecast; an empty list wipes it.
                if (weathers == null)
                {
                    return;
                }
                // The delete and all inserts share this transaction, so a failure on any item
                // rolls everything back on dispose and leaves the previous rows in place.
                using( var transaction = Connection.BeginTransaction() )
                {
                    using( var deleteCommand = new SQLiteCommand( DeleteSqlWeather, Connection, transaction ) )
                    {
                        deleteCommand.ExecuteNonQuery();
                    }
                    foreach( BigmirWeather weatherItem in weathers )
                    {
                        using( var insertCommand = new SQLiteCommand( InsertSqlWeather, Connection, transaction ) )
                        {
                            // The date is bound as DbType.DateTime, and the getter reads it back
                            // with GetDateTime.
                            insertCommand.Parameters.Add( "@date", DbType.DateTime );
                            insertCommand.Parameters["@date"].Value = weatherItem.Date;

                            insertCommand.Parameters.Add( "@weather_type_id", DbType.Int32 );
                            insertCommand.Parameters["@weather_type_id"].Value = weatherItem.WeatherTypeId;

                            insertCommand.Parameters.Add( "@weather_type_descr", DbType.String );
                            // A null or empty description or city becomes an empty string, so the
                            // getter's GetString reads succeed.
                            insertCommand.Parameters["@weather_type_descr"].Value = String.IsNullOrEmpty(weatherItem.WeatherTypeDescr) ? string.Empty : weatherItem.WeatherTypeDescr;

                            insertCommand.Parameters.Add( "@city_name", DbType.String );
                            insertCommand.Parameters["@city_name"].Value = String.IsNullOrEmpty(weatherItem.CityName) ? string.Empty : weatherItem.CityName;

                            insertCommand.Parameters.Add( "@temp_night", DbType.Int32 );
                            insertCommand.Parameters["@temp_night"].Value = weatherItem.TempNight;

                            insertCommand.Parameters.Add( "@temp_day", DbType.Int32 );
                            insertCommand.Parameters["@temp_day"].Value = weatherItem.TempDay;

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
