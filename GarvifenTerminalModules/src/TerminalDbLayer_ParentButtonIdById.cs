/*
 * Looks up the parent of a service button, returning null both when the button does not exist and
 * when it has no parent, because rows with a NULL parent_button_id are filtered out in SQL.
 */
using System.Data.SQLite;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region IDBServiceManager Members

        public int? ParentButtonId(int buttonId)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT sb.parent_button_id " +
                                                            "from SERVICES_BUTTONS sb " +
                                                            "where sb.button_id = @button_id " +
                                                                "and sb.parent_button_id is not null",Connection))
            {
                command.Parameters.AddWithValue("@button_id", buttonId);
                using( SQLiteDataReader reader = command.ExecuteReader() )
                {
                    if (reader.HasRows)
                    {
                        // Only the first row is read; any further rows for the same button_id are
                        // ignored.
                        reader.Read();
                        return DBValueHelper.SafeValue<int?>( reader, "parent_button_id" );
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
