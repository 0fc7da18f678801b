/*
 * Reads database column values and converts them to a requested type, including nullable and enum
 * types. Both public methods go through one private converter, catch anything it throws, log the
 * message through a shared logger and return the type's default.
 */
using log4net;
using System;
using System.Data.SQLite;

namespace Garvifen.Terminal.Modules
{
    public static class DBValueHelper
    {
        public static readonly ILog Logger = LogManager.GetLogger("TerminalDbHelper");

        /// <summary>
        /// Получить из бд объект без паники
        /// </summary>
        public static T SafeObjValue<T>(object value)
        {
            T result = default(T);
            try
            {
                result = ObjValue<T>(value);
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Ошибка при получении значения. Ошибка - {0}", exc.Message);
            }

            return result;
        }

        /// <summary>
        /// Получить из бд нужный тип для столюца без паники
        /// </summary>
        public static T SafeValue<T>(this SQLiteDataReader reader, string fieldName)
        {
            // Stays default if the column lookup or the conversion throws, so an unknown column
            // name also yields default.
            T result = default(T);
            try
            {
                result = ObjValue<T>(reader[fieldName]);
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Ошибка при получении значения для колонки \"{0}\". Ошибка - {1}",
                    fieldName, exc.Message);
            }

            return result;
        }

        /// <summary>
        /// Получить из бд нужный тип для столюца без паники
        /// </summary>
        private static T ObjValue<T>(object value)
        {
            // A NULL column arrives as DBNull.Value; both cases give default, so int gives 0 and
            // int? gives null.
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }

            T result;

            var type = typeof(T);
            // Convert.ChangeType cannot target a Nullable type, so conversion uses the underlying
            // type, and the boxed result still casts back to T.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                // для enum сначала конвертим в целое, затем в enum любого базового типа
                result = (T)Enum.ToObject(type, Convert.ToInt64(value));
            }
            else
            {
                result = (T)Convert.ChangeType(value, type);
            }

            return result;
        }
    }
}
