/*
 * Keeps the history of the kiosk's configuration (validator, ports, route, ...) in KIOSK_CONFIG: every
 * change is a new row, the newest row of a parameter is its value, and rows wait unsent until the
 * events sender has reported them to the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;
using Interfaces.DB.Enums;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region IDBSettingsConfig

        public void AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId = null)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("INSERT INTO KIOSK_CONFIG (parameter_id, setting_value, user_id) VALUES (@parameter_id, @setting_value, @user_id)", Connection))
                {
                    command.Parameters.Add("@parameter_id", DbType.Int32).Value = (int)parameter;
                    command.Parameters.Add("@setting_value", DbType.String).Value = settingValue;
                    command.Parameters.Add("@user_id", DbType.Int32).Value = userId;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void MarkConfigSettingsAsSent(int id, DateTime time)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("UPDATE KIOSK_CONFIG SET sent_date = @sent_date WHERE kiosk_config_id = @kiosk_config_id", Connection))
                {
                    command.Parameters.Add("@sent_date", DbType.DateTime).Value = time;
                    command.Parameters.Add("@kiosk_config_id", DbType.Int32).Value = id;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The changes not sent yet, oldest first.
        /// </summary>
        public List<ConnectionSettingsConfig> GetSettingsConfig
        {
            get
            {
                var settings = new List<ConnectionSettingsConfig>();
                using (var command = new SQLiteCommand("SELECT * FROM KIOSK_CONFIG WHERE sent_date IS NULL ORDER BY kiosk_config_id", Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        settings.Add(new ConnectionSettingsConfig
                        {
                            KioskConfigId = reader.SafeValue<int>("kiosk_config_id"),
                            ParameterId = reader.SafeValue<int>("parameter_id"),
                            SettingValue = reader.SafeValue<string>("setting_value"),
                            UserId = reader.SafeValue<int?>("user_id"),
                            CreateDate = reader.SafeValue<DateTime>("create_date")
                        });
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// The newest value of the parameter, or null when it was never stored.
        /// </summary>
        public string GetConfigValue(KioskConfigParameters parameter)
        {
            using (var command = new SQLiteCommand("SELECT setting_value FROM KIOSK_CONFIG WHERE parameter_id = @parameter_id ORDER BY kiosk_config_id DESC LIMIT 1", Connection))
            {
                command.Parameters.Add("@parameter_id", DbType.Int32).Value = (int)parameter;
                return DBValueHelper.SafeObjValue<string>(command.ExecuteScalar());
            }
        }

        #endregion
    }
}
