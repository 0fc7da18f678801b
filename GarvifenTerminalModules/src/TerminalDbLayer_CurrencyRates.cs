/*
 * Holds the exchange-rate table shown on the kiosk, replaced in full on every update.
 * UpdateCurrencyRates deletes all rows and inserts each BigmirCurrencyRate inside one transaction
 * under the write lock, trimming the currency name to its first three characters. The
 * CurrencyRates getter reads every row back under the same lock and rebuilds the objects. It uses
 * decimal reads for the cash_buy, cash_sale and nbu columns and their _dynamic companions.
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
        private const string SelectSqlCurrencyRates = "SELECT * FROM BIGMIR_CURRENCY_RATES";
        private const string DeleteSqlCurrencyRates = "DELETE FROM BIGMIR_CURRENCY_RATES";

        /// <summary>
        /// Each value column has a matching _dynamic column; the insert and the getter both list
        /// them in the same pairs, so adding a pair needs changes in both places.
        /// </summary>
        private const string InsertSqlCurrencyRates =
            @"INSERT INTO BIGMIR_CURRENCY_RATES 
                    (date, currency_id, currency_short_name, cash_buy, cash_buy_dynamic, cash_sale, cash_sale_dynamic, nbu, nbu_dynamic) 
                VALUES 
                    (@date, @currency_id, @currency_short_name, @cash_buy, @cash_buy_dynamic, @cash_sale, @cash_sale_dynamic, @nbu, @nbu_dynamic)";

        #region TerminalDbLayer Members

        public List<BigmirCurrencyRate> CurrencyRates
        {
            get
            {
                // An empty table yields an empty list rather than null.
                var result = new List<BigmirCurrencyRate>();
                lock( locker )
                using( var command = new SQLiteCommand( SelectSqlCurrencyRates, Connection ) )
                {
                    using( var reader = command.ExecuteReader() )
                    {
                        if( reader.HasRows )
                        {
                            while( reader.Read() )
                            {
                                var item = new BigmirCurrencyRate();
                                item.Date = reader.GetDateTime( reader.GetOrdinal( "date" ) );
                                item.CurrencyId = DBValueHelper.SafeValue<int>( reader, "currency_id" );
                                // currency_short_name comes back as stored; when written by
                                // UpdateCurrencyRates it is the three-character prefix or an empty
                                // string.
                                item.CurrencyName = reader.GetString( reader.GetOrdinal( "currency_short_name" ) );
                                // Amounts written with DbType.Currency are read here with
                                // GetDecimal, so they reach the object as decimal values rather
                                // than floating point.
                                item.CashBuy = reader.GetDecimal( reader.GetOrdinal( "cash_buy" ) );
                                item.CashBuyDynamic = reader.GetDecimal( reader.GetOrdinal( "cash_buy_dynamic" ) );
                                item.CashSale = reader.GetDecimal( reader.GetOrdinal( "cash_sale" ) );
                                item.CashSaleDynamic = reader.GetDecimal( reader.GetOrdinal( "cash_sale_dynamic" ) );
                                item.Nbu = reader.GetDecimal( reader.GetOrdinal( "nbu" ) );
                                item.NbuDynamic = reader.GetDecimal( reader.GetOrdinal( "nbu_dynamic" ) );
                                result.Add( item );
                            }
                        }
                    }
                }
                return result;
            }
        }

        public void UpdateCurrencyRates( List<BigmirCurrencyRate> rates )
        {
            lock( locker )
            {
                // Null rates are ignored and the previous table is kept; an empty list clears it.
                if (rates == null)
                {
                    return;
                }
                // Because the delete and all inserts share one transaction, an exception on any
                // item skips Commit and the dispose rolls back to the old rates.
                using( var transaction = Connection.BeginTransaction() )
                {
                    using( var deleteCommand = new SQLiteCommand( DeleteSqlCurrencyRates, Connection, transaction ) )
                    {
                        deleteCommand.ExecuteNonQuery();
                    }
                    foreach( BigmirCurrencyRate currencyItem in rates )
                    {
                        using( var insertCommand = new SQLiteCommand( InsertSqlCurrencyRates, Connection, transaction ) )
                        {
                            insertCommand.Parameters.Add( "@date", DbType.DateTime );
                            insertCommand.Parameters["@date"].Value = currencyItem.Date;

                            insertCommand.Parameters.Add( "@currency_id", DbType.Int32 );
                            insertCommand.Parameters["@currency_id"].Value = currencyItem.CurrencyId;

                            insertCommand.Parameters.Add( "@currency_short_name", DbType.String );
                            // Only the first three characters are kept, so a name such as "USD
                            // extra text" is stored as "USD"; null or empty becomes an empty
                            // string.
                            insertCommand.Parameters["@currency_short_name"].Value = String.IsNullOrEmpty(currencyItem.CurrencyName)
                                                                       ? string.Empty
                                                                       : currencyItem.CurrencyName.Substring(0, 3); //NOTE: в валюте могут приходить дополнительные символы: Доллар США 

                            // DbType.Currency is used for all six amount parameters, matching the
                            // decimal properties they come from.
                            insertCommand.Parameters.Add( "@cash_buy", DbType.Currency );
                            insertCommand.Parameters["@cash_buy"].Value = currencyItem.CashBuy;

                            insertCommand.Parameters.Add( "@cash_buy_dynamic", DbType.Currency );
                            insertCommand.Parameters["@cash_buy_dynamic"].Value = currencyItem.CashBuyDynamic;

                            insertCommand.Parameters.Add( "@cash_sale", DbType.Currency );
                            insertCommand.Parameters["@cash_sale"].Value = currencyItem.CashSale;

                            insertCommand.Parameters.Add( "@cash_sale_dynamic", DbType.Currency );
                            insertCommand.Parameters["@cash_sale_dynamic"].Value = currencyItem.CashSaleDynamic;

                            insertCommand.Parameters.Add( "@nbu", DbType.Currency );
                            insertCommand.Parameters["@nbu"].Value = currencyItem.Nbu;

                            insertCommand.Parameters.Add( "@nbu_dynamic", DbType.Currency );
                            insertCommand.Parameters["@nbu_dynamic"].Value = currencyItem.NbuDynamic;

                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    // Commit makes the delete and the inserts take effect together.
                    transaction.Commit();
                }
            }
        }

        #endregion
    }
}
