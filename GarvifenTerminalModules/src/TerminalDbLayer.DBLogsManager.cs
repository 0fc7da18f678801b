/*
 * Deletes log rows older than a given time, under the shared locker so it does not interleave with
 * the other locked writes.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Удаляет записи из лога
        /// </summary>
        /// <param name="from"> дата, записи старше которой удаляются </param>
        public void DeleteLogsEntry(DateTime from)
        {
            lock(locker)
            {
                // The comparison is strictly less than, so a row stamped exactly at from is kept.
                const string sql = "DELETE FROM LOG WHERE (date < @time_occured)";
                using(SQLiteCommand command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@time_occured", DbType.DateTime);
                    command.Parameters["@time_occured"].Value = from;
                    command.ExecuteNonQuery();
                }
            }
        }

    }
}
