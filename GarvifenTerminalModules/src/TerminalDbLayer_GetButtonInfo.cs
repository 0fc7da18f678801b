/*
 * Builds a ButtonInfo for one button from SERVICES_BUTTONS and returns null when no row has that
 * button_id. A correlated subquery counts the activated services attached to the button, and that
 * count, not the button's own activated column, decides ButtonInfo.Activated. If univarsal_image
 * holds a value it is resolved through GetMultimedia. Errors are logged and rethrown to the
 * caller.
 */
using Garvifen.Common.BusinessObjects;
using System;
using System.Data.SQLite;
using Interfaces.DB;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region IDBServiceManager Members

        public ButtonInfo GetButtonInfo(Int32 idButton)
        {
            try
            {
                ButtonInfo buttonInfo = null;
                using (SQLiteCommand command = new SQLiteCommand(@"SELECT SERVICES_BUTTONS.[group_id], 
        SERVICES_BUTTONS.[name], 
	    SERVICES_BUTTONS.type_id,
        (SELECT count(1) FROM SERVICES s WHERE s.[button_id] = SERVICES_BUTTONS.[button_id] and  s.[activated] = 1) activated_count,
	    SERVICES_BUTTONS.[activated], 
	    SERVICES_BUTTONS.[univarsal_image] 
FROM  SERVICES_BUTTONS 
WHERE (SERVICES_BUTTONS.[button_id] = @button_id)", Connection))
                {
                    command.Parameters.Add("@button_id", System.Data.DbType.Int32);
                    command.Parameters["@button_id"].Value = idButton;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // This is read before the initializer so the image lookup only runs
                            // for a non-NULL id.
                            int? universalImage = DBValueHelper.SafeValue<int?>(reader, "univarsal_image");
                            // With three services on the button and two of them activated,
                            // activated_count is 2 and Activated is true; with none activated it
                            // is 0 and false.
                            buttonInfo = new ButtonInfo
                                             {
                                                 ID = idButton,
                                                 GroupId = (Decimal)DBValueHelper.SafeValue<Int32>(reader, "group_id"),
                                                 Name = DBValueHelper.SafeValue<String>(reader, "name"),
                                                 Activated =
                                                     DBValueHelper.SafeValue<Int32>(reader, "activated_count") != 0,
                                                 TypeID = DBValueHelper.SafeValue<Int32>(reader, "type_id"),
                                                 UniversalImage =
                                                     !universalImage.HasValue ? null : GetMultimedia(universalImage.Value),
                                             };
                        }
                    }
                }
                return buttonInfo;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                // Unlike the cache methods, failures here are not swallowed, and the bare throw
                // keeps the original stack trace.
                throw;
            }
        }
        #endregion
    }
}
