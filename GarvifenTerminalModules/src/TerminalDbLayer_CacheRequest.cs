/*
 * Caches responses to lookup requests in CACHED_REQUESTS until their expiration time. Entries are
 * keyed by service, request type and language, plus an optional key built from selected request
 * properties. SaveCachedRequest first purges expired rows, then stores the serialised
 * OutValidateArgs with the property names (key_vars) and the key computed from them.
 * GetCachedRequest later recomputes the key from the incoming request's properties with the same
 * GetKeyFromVars and returns the first row that matches. Both methods log and swallow errors, so a
 * cache failure looks like a miss.
 */
using AESCrypto;
using System;
using log4net;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region ITerminalDbLayer Members

        /// <summary>
        /// Очищает всю кешированную информацию 
        /// </summary>
        public void ClearCachedRequests()
        {
            lock (locker)
            {
                using (SQLiteCommand command = new SQLiteCommand("DELETE FROM CACHED_REQUESTS", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Возвращает кешированный запрос получения информации в зависимости от запрошенных параметров
        /// </summary>
        /// <returns>null, если информации нет или истекло время жизни</returns>
        public OutValidateArgs GetCachedRequest(InValidateArgs validateArgs)
        {
            // Any exception, including a failed deserialisation, lands in the catch below, and the
            // method then returns null as it does for a miss.
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(
                    "SELECT key_vars, key, out_validate_args " +
                    "FROM   CACHED_REQUESTS " +
                    "WHERE  serv_id = @serv_id and " +
                    "       request_type = @request_type and " +
                    "       current_language = @current_language and " +
                    "       expiration_date  > DATETIME('now', 'localtime') "+
                    "order by ifnull(key_vars, '') desc ", Connection))
                {
                    command.Parameters.Add("@serv_id", DbType.Int32).Value = validateArgs.ServiceID;
                    command.Parameters.Add("@request_type", DbType.String).Value = validateArgs.RequestType;
                    command.Parameters.Add("@current_language", DbType.String).Value = validateArgs.CurrentLanguage;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return null;
                        }
                        while (reader.Read())
                        {
                            string keyVars = (reader.IsDBNull(reader.GetOrdinal("key_vars")))
                                                 ? string.Empty
                                                 : reader.GetString(reader.GetOrdinal("key_vars"));
                            string key = Convert.ToString(reader["key"]);

                            // A row with key_vars is skipped unless its stored key equals the key
                            // built from this request, while a row without key_vars matches any
                            // request; for example, key_vars "account" with stored key
                            // "account=42;" matches only when Props has account set to 42.
                            if (!string.IsNullOrEmpty(keyVars) &&
                                (string.IsNullOrEmpty(key) || !key.Equals(GetKeyFromVars(keyVars, validateArgs.Props))))
                            {
                                continue;
                            }

                            return
                                Serializer.ExtractObject<OutValidateArgs>(
                                    GetBytes(reader, "out_validate_args"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при получении закешированных запросов", ex);
            }

            return null;
        }

        /// <summary>
        /// Сохраняет запрос к киоску
        /// </summary>
        public void SaveCachedRequest(InValidateArgs inValidateArgs, OutValidateArgs outValidateArgs)
        {
            try
            {
                // Expired rows are removed on every save so stale entries do not pile up; the get
                // query also filters on expiration_date, so expired rows are never returned
                // between purges.
                using (SQLiteCommand delete = new SQLiteCommand("DELETE FROM CACHED_REQUESTS " +
                                                " WHERE expiration_date <  DATETIME('now', 'localtime') ", Connection))
                {
                    delete.ExecuteNonQuery();
                }

                using (SQLiteCommand command = new SQLiteCommand(@"INSERT INTO CACHED_REQUESTS (serv_id, request_type, current_language, key_vars, key, out_validate_args, expiration_date) 
                    VALUES (@serv_id, @request_type, @current_language, @key_vars, @key, @out_validate_args, @expiration_date)", Connection))
                {
                    command.Parameters.Add("@serv_id", DbType.Int32).Value = inValidateArgs.ServiceID;
                    command.Parameters.Add("@request_type", DbType.String).Value = inValidateArgs.RequestType;
                    command.Parameters.Add("@current_language", DbType.String).Value = inValidateArgs.CurrentLanguage;
                    command.Parameters.Add("@key_vars", DbType.String).Value = outValidateArgs.СacheKeyVars;
                    command.Parameters.Add("@expiration_date", DbType.DateTime).Value = outValidateArgs.СacheExpirationDate;
                    // The key is only computed when key_vars is set; otherwise NULL is stored and
                    // the entry serves any property values.
                    command.Parameters.Add("@key", DbType.String).Value = !string.IsNullOrEmpty(outValidateArgs.СacheKeyVars) 
                                                                            ? GetKeyFromVars(outValidateArgs.СacheKeyVars, inValidateArgs.Props) 
                                                                            : null;

                    byte[] resultFields = (new Serializer<OutValidateArgs>()).WriteObject(outValidateArgs);

                    command.Parameters.Add("@out_validate_args", DbType.Binary, resultFields.Length).Value = resultFields;

                    command.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Ошибка при сохраненнии закешированного запроса", ex);
            }
        }
        #endregion

        /// <summary>
        /// Joins "name=value;" for each name in keyVars that Props contains, in keyVars order, and
        /// skips names that are absent; for example, keyVars "account;phone" with only account=42
        /// present gives "account=42;". Save and get must build the key the same way, so changing
        /// this format makes existing entries stop matching until they expire.
        /// </summary>
        private string GetKeyFromVars(string keyVars, System.Collections.Specialized.StringDictionary props)
        {
            return
                keyVars
                .Split(';').Where(props.ContainsKey)
                .Aggregate(string.Empty, (current, s) => current + string.Format("{0}={1};", s, props[s]));
        }

        /// <summary>
        /// Reads a blob column in 2 KB chunks until GetBytes returns 0, moving the offset forward
        /// by the amount read each time; for example, a 5000-byte value is read as 2048, 2048 and
        /// 904 bytes, and then 0 ends the loop.
        /// </summary>
        private byte[] GetBytes(SQLiteDataReader reader, string fieldName)
        {
            const int chunkSize = 2 * 1024;
            byte[] buffer = new byte[chunkSize];
            long dataOffset = 0;

            using (MemoryStream stream = new MemoryStream())
            {
                while (true)
                {
                    long bytesRead = reader.GetBytes(reader.GetOrdinal(fieldName), dataOffset, buffer, 0, buffer.Length);
                    if (bytesRead <= 0)
                        break;

                    stream.Write(buffer, 0, (int)bytesRead);
                    dataOffset += bytesRead;
                }

                return stream.ToArray();
            }
        }
    }
}
