/*
 * Keeps the kiosk's records in a local SQLite database through the shared Connection, and most
 * methods take the locker object while they run. Cassette, device, event-log and kiosk-lock rows
 * share one cycle: a row is written locally, a getter or an external caller picks up rows whose
 * sent column is still NULL, and a matching Mark...AsSent call stamps them so they are not picked
 * up again. The purge methods then delete only rows that already carry that stamp, so nothing is
 * removed before it is reported. Kiosk properties live in a key/value table that can be read one
 * key at a time, upserted one key at a time or replaced wholesale. Map data is stored
 * base64-encoded in CONFIG, and two pass-through methods run SQL supplied by the caller, one of
 * them returning the rows as quoted CSV text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Map;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;

namespace Garvifen.Terminal.Modules
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Local
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Returns when the cassette was removed, or null while it is still installed (column NULL)
        /// or when no row has that id.
        /// </summary>
        public DateTime? GetCassetteRemovedTime(long cassetteId)
        {
            using (var command = new SQLiteCommand("SELECT time_removed FROM CASSETTES WHERE (cass_id = @cass_id)", Connection))
            {
                command.Parameters.AddWithValue("@cass_id", cassetteId);
                var value = command.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the column is NULL,
                // and casting either one to DateTime would throw, so both are checked.
                if (value == DBNull.Value || value == null)
                    return null;

                return (DateTime)value;
            }

        }

        /// <summary>
        /// Stamps time_installed_sent with the database's current time to record that this
        /// cassette's installation was reported; an unknown id changes no rows and does not throw.
        /// </summary>
        public void MarkCassetteInstalledAsSent(long cassId)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("UPDATE CASSETTES SET time_installed_sent = CURRENT_TIMESTAMP WHERE (cass_id = @cass_id)", Connection))
                {
                    command.Parameters.Add("@cass_id", DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same as the installed stamp but for removal; DeleteSentCassettesForPeriod deletes only
        /// rows whose time_removed_sent is set here.
        /// </summary>
        public void MarkCassetteRemovedAsSent(long cassId)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("UPDATE CASSETTES SET time_removed_sent = CURRENT_TIMESTAMP WHERE (cass_id = @cass_id)", Connection))
                {
                    command.Parameters.Add("@cass_id", DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the cassette row whether or not it was reported.
        /// </summary>
        public void DeleteCassette(long cassetteId)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("DELETE FROM CASSETTES WHERE (cass_id = @cass_id)", Connection))
                {
                    command.Parameters.Add("@cass_id", DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassetteId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Purges cassettes that were removed before dateTime and whose removal was already
        /// reported; a cassette still installed has a NULL time_removed, the comparison is not true
        /// for it, so it is never deleted here.
        /// </summary>
        public void DeleteSentCassettesForPeriod(DateTime dateTime)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("DELETE FROM CASSETTES " +
                                                       "WHERE (time_removed < @time_removed) AND (time_removed_sent IS NOT NULL)",
                                                       Connection))
                {
                    command.Parameters.Add("@time_removed", DbType.DateTime);
                    command.Parameters["@time_removed"].Value = dateTime;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Appends a device row only when it differs from the latest row stored for the same device
        /// type, so repeated start-ups with the same hardware add nothing. Example: if the last
        /// printer row is model "A", serial "1", a call with "A", "1" and the same description
        /// writes nothing, while serial "2" adds a new row.
        /// </summary>
        public void AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription)
        {
            lock (locker)
            {
                // Nulls are turned into empty strings so that they are stored as text and compared
                // against strings read back from the table.
                if (deviceModel == null)
                    deviceModel = string.Empty;
                if (deviceSerial == null)
                    deviceSerial = string.Empty;
                if (deviceDescription == null)
                    deviceDescription = string.Empty;
                const string deviceQueryString = "SELECT dev_model, dev_serial, dev_description FROM KIOSK_DEVICES " +
                                                 "WHERE (dev_type_id = @dev_type_id) ORDER BY kiosk_dev_id DESC LIMIT 1";
                bool hasRows = false;
                string dev_model = string.Empty;
                string dev_serial = string.Empty;
                string dev_description = string.Empty;
                // The enum's underlying number is what is stored in dev_type_id and matched
                // against.
                var dev_type_id = Convert.ToInt32(deviceType);
                using (SQLiteCommand deviceCommand = new SQLiteCommand(deviceQueryString, Connection))
                {
                    deviceCommand.Parameters.Add("@dev_type_id", DbType.Int32);
                    deviceCommand.Parameters["@dev_type_id"].Value = dev_type_id;

                    // The reader is closed before the insert runs, so the same connection can run
                    // the second command.
                    using (SQLiteDataReader deviceReader = deviceCommand.ExecuteReader())
                    {
                        if (deviceReader.HasRows)
                        {
                            deviceReader.Read();
                            hasRows = true;
                            dev_model = deviceReader.GetString(deviceReader.GetOrdinal("dev_model"));
                            dev_serial = deviceReader.GetString(deviceReader.GetOrdinal("dev_serial"));
                            dev_description = deviceReader.GetString(deviceReader.GetOrdinal("dev_description"));
                        }
                    }
                    // Inserts when there is no earlier row for this type or when any of the three
                    // text fields has changed.
                    if (!hasRows || dev_model != deviceModel ||
                        dev_serial != deviceSerial ||
                        dev_description != deviceDescription)
                    {
                        using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO KIOSK_DEVICES " +
                                                                               "(dev_type_id, dev_model, dev_serial, dev_description) VALUES " +
                                                                               "(@dev_type_id, @dev_model, @dev_serial, @dev_description)", Connection))
                        {
                            insertCommand.Parameters.Add("@dev_type_id", DbType.Int32);
                            insertCommand.Parameters["@dev_type_id"].Value = dev_type_id;
                            insertCommand.Parameters.Add("@dev_model", DbType.String);
                            insertCommand.Parameters["@dev_model"].Value = deviceModel;
                            insertCommand.Parameters.Add("@dev_serial", DbType.String);
                            insertCommand.Parameters["@dev_serial"].Value = deviceSerial;
                            insertCommand.Parameters.Add("@dev_description", DbType.String);
                            insertCommand.Parameters["@dev_description"].Value = deviceDescription;
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the oldest device row not yet reported, or null when every row has time_sent;
        /// once MarkKioskDeviceAsSent stamps its id, the next read returns the following row.
        /// </summary>
        public Garvifen.Common.BusinessObjects.KioskDevices KioskDevices
        {
            get
            {
                Garvifen.Common.BusinessObjects.KioskDevices kioskDevices = null;
                using (var command = new SQLiteCommand("SELECT * FROM KIOSK_DEVICES WHERE (time_sent IS NULL) ORDER BY kiosk_dev_id ASC LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            kioskDevices = new Garvifen.Common.BusinessObjects.KioskDevices
                            {
                                KioskDeviceID = DBValueHelper.SafeValue<int>(reader, "kiosk_dev_id"),
                                DeviceTypeID = DBValueHelper.SafeValue<int>(reader, "dev_type_id"),
                                DeviceModel = reader.GetString(reader.GetOrdinal("dev_model")),
                                DeviceSerial = reader.GetString(reader.GetOrdinal("dev_serial")),
                                DeviceDescription = reader.GetString(reader.GetOrdinal("dev_description")),
                                TimeInstalled = reader.GetDateTime(reader.GetOrdinal("time_installed"))
                            };
                        }
                    }
                }
                return kioskDevices;
            }
        }

        /// <summary>
        /// Stamps time_sent so the row drops out of the KioskDevices query.
        /// </summary>
        public void MarkKioskDeviceAsSent(int kioskDeviceId)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("UPDATE KIOSK_DEVICES SET time_sent = CURRENT_TIMESTAMP WHERE (kiosk_dev_id = @kiosk_dev_id)", Connection))
                {
                    command.Parameters.Add("@kiosk_dev_id", DbType.Int32);
                    command.Parameters["@kiosk_dev_id"].Value = kioskDeviceId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes an event unless it repeats the last event from the same source with the same
        /// data. Example: if the latest row for a source has event_id 12 and bin_data "A", a call
        /// with code 12 and "A" writes nothing, while data "B" or another code writes a row.
        /// UpDatabase and LaunchSuccess events are always written.
        /// </summary>
        public void AddToEventLog(EventSource eventSource, EventCode eventCode, string binData = null)
        {
            lock (locker)
            {
                // Only the newest row of this source is compared, so an event that comes back
                // after a different one is logged again.
                const string eventQueryString = "SELECT event_id, bin_data FROM EVENT_LOG " +
                                                "WHERE (event_src_id = @event_src_id) ORDER BY event_log_id DESC LIMIT 1";
                var event_src_id = Convert.ToInt32(eventSource);
                var eventId = Convert.ToInt32(eventCode);
                var retrievedEventId = 0;
                string retrievedEventData = string.Empty;
                using (SQLiteCommand deviceCommand = new SQLiteCommand(eventQueryString, Connection))
                {
                    deviceCommand.Parameters.Add("@event_src_id", DbType.Int32);
                    deviceCommand.Parameters["@event_src_id"].Value = event_src_id;
                    using (SQLiteDataReader eventReader = deviceCommand.ExecuteReader())
                    {
                        if (eventReader.HasRows)
                        {
                            eventReader.Read();
                            retrievedEventId = DBValueHelper.SafeValue<int>(eventReader, "event_id");
                            retrievedEventData = eventReader.IsDBNull(eventReader.GetOrdinal("bin_data")) ?
                                null : eventReader.GetString(eventReader.GetOrdinal("bin_data"));
                        }
                    }
                    // A retrieved id of 0 means no earlier row was found for this source.
                    if ((retrievedEventId == 0) ||
                         ((retrievedEventId != eventId) || (eventCode == EventCode.UpDatabase) || eventCode == EventCode.LaunchSuccess || retrievedEventData != binData))
                    {
                        using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO EVENT_LOG " +
                                                                               "(event_src_id, event_id, time_occured, bin_data) VALUES " +
                                                                               "(@event_src_id, @event_id, STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW'), @bin_data)", Connection))
                        {
                            insertCommand.Parameters.Add("@event_src_id", DbType.Int32);
                            insertCommand.Parameters["@event_src_id"].Value = event_src_id;
                            insertCommand.Parameters.Add("@event_id", DbType.Int32);
                            insertCommand.Parameters["@event_id"].Value = eventId;
                            insertCommand.Parameters.Add("@bin_data", DbType.String);
                            // An empty or null binData is stored as NULL; because a NULL read back
                            // becomes null, a repeat call with null binData is matched, but a
                            // repeat call with an empty string is not.
                            insertCommand.Parameters["@bin_data"].Value = !string.IsNullOrEmpty(binData) ? (object)binData : DBNull.Value;
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most 50 unsent events, oldest first; the caller sends them and passes their
        /// ids to MarkEventLogsAsSent, so the next read moves on to the next batch.
        /// </summary>
        public List<Garvifen.Common.BusinessObjects.EventLog> EventLogs
        {
            get
            {
                var eventLogs = new List<Garvifen.Common.BusinessObjects.EventLog>();
                using (var command = new SQLiteCommand("SELECT * FROM EVENT_LOG WHERE time_sent IS NULL ORDER BY event_log_id ASC LIMIT 50", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var eventLog = new Garvifen.Common.BusinessObjects.EventLog
                                {
                                    EventLogID = DBValueHelper.SafeValue<int>(reader, "event_log_id"),
                                    EventID = DBValueHelper.SafeValue<int>(reader, "event_id"),
                                    EventSourceID = DBValueHelper.SafeValue<int>(reader, "event_src_id"),
                                    TimeOccured = reader.GetDateTime(reader.GetOrdinal("time_occured")),
                                    BinData = DBValueHelper.SafeValue<string>(reader, "bin_data")
                                };
                                // Long payloads are shortened to their first 2048 characters; a
                                // 3000-character value keeps characters 0 to 2047.
                                if (eventLog.BinData != null && eventLog.BinData.Length > 2048)
                                    eventLog.BinData = eventLog.BinData.Remove(2048);
                                eventLogs.Add(eventLog);
                            }
                        }
                    }
                }
                return eventLogs;
            }
        }

        /// <summary>
        /// Stamps time_sent on the events whose ids are passed as one comma-separated string.
        /// </summary>
        public void MarkEventLogsAsSent(string eventLogIds)
        {
            lock (locker)
            {
                // Each token is trimmed and kept only if it parses as a long, so only digits (and
                // an optional sign) reach the IN list; for example, "3, 7,x" becomes "3,7". Null
                // input is treated as empty.
                var safeIds = string.Join(",", (eventLogIds ?? string.Empty).Split(',')
                                                   .Select(id => id.Trim())
                                                   .Where(id => { long parsed; return long.TryParse(id, out parsed); }));
                using (var command = new SQLiteCommand("UPDATE EVENT_LOG SET time_sent = CURRENT_TIMESTAMP " +
                                                       $"WHERE (event_log_id in ({safeIds}))", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes one event by id, whether or not it was reported.
        /// </summary>
        public void DeleteEventLogEntry(int eventLogId)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("DELETE FROM EVENT_LOG WHERE (event_log_id = @event_log_id)", Connection))
                {
                    command.Parameters.Add("@event_log_id", DbType.Int32);
                    command.Parameters["@event_log_id"].Value = eventLogId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Purges events that occurred before dateTime and were already reported; unsent events are
        /// never deleted here.
        /// </summary>
        public void DeleteEventLogEntry(DateTime dateTime)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("DELETE FROM EVENT_LOG " +
                                                       "WHERE (time_occured < @time_occured) AND (time_sent IS NOT NULL)",
                                                       Connection))
                {
                    command.Parameters.Add("@time_occured", DbType.DateTime);
                    command.Parameters["@time_occured"].Value = dateTime;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL and returns the result as CSV text: a header line of column
        /// names, then one line per row, with every field wrapped in double quotes, separated by
        /// commas and ending with Environment.NewLine. Example: columns id and name with one row 1,
        /// "x" give "id","name" then "1","x".
        /// </summary>
        public string ExecuteSelectQuery(string queryString)
        {
            const string dQuotes = "\"";
            const string comma = ",";
            var sb = new StringBuilder();
            using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
            {
                using (SQLiteDataReader sourceReader = command.ExecuteReader())
                {
                    // When the query returns no rows the result is an empty string, without a
                    // header line.
                    if (sourceReader.HasRows)
                    {
                        for (var i = 0; i < sourceReader.FieldCount; i++)
                        {
                            if (i > 0)
                                sb.Append(comma);
                            sb.Append(dQuotes + sourceReader.GetName(i) + dQuotes);
                        }
                        sb.Append(Environment.NewLine);
                        while (sourceReader.Read())
                        {
                            for (var i = 0; i < sourceReader.FieldCount; i++)
                            {
                                if (i > 0)
                                    sb.Append(comma);
                                // Values are turned into text by string concatenation, so a NULL
                                // (DBNull) field comes out as "".
                                sb.Append(dQuotes + sourceReader.GetValue(i) + dQuotes);
                            }
                            sb.Append(Environment.NewLine);
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs caller-supplied non-query SQL under the lock and returns the affected-row count
        /// that ExecuteNonQuery reports.
        /// </summary>
        public int ExecuteOtherQuery(string queryString)
        {
            lock (locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
                    return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// COUNT(*) always yields one row, so an empty table gives 0 rather than no result.
        /// </summary>
        public int KioskPropertiesCount
        {
            get
            {
                var count = 0;
                using (var command = new SQLiteCommand("SELECT COUNT(*) as count FROM KIOSK_PROPERTIES", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            count = DBValueHelper.SafeValue<int>(reader, "count");
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Looks up one property by key and returns its value; when the key is missing or the query
        /// throws, it returns an empty string, so to callers a missing key and an empty value look
        /// alike.
        /// </summary>
        public string GetKioskProperty(string name)
        {
            lock (locker)
            {
                try
                {
                    using (var command = new SQLiteCommand("SELECT value FROM KIOSK_PROPERTIES Where key=@key", Connection))
                    {
                        command.Parameters.AddWithValue("@key", name);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                return DBValueHelper.SafeValue<string>(reader, "value");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed; the method then falls through to the
                    // empty-string result.
                    Logger.Error(e.Message, e);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The enum member's name is used as the key text.
        /// </summary>
        public string GetKioskProperty(KioskPropertyKeys prop)
            => GetKioskProperty(prop.ToString());

        /// <summary>
        /// Reads the property as a bool; a missing, empty or unparsable value such as "yes" gives
        /// false, while Boolean.TryParse accepts "true" in any letter case.
        /// </summary>
        public bool CanBeEncashedWithoutCassette
        {
            get
            {
                var result = false;
                try
                {
                    bool enc;
                    if (Boolean.TryParse(GetKioskProperty(KioskPropertyKeys.WorkWithOutCassette), out enc))
                        result = enc;
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
                return result;
            }
        }

        /// <summary>
        /// Inserts or updates one property and returns true; it returns false without writing when
        /// the key already holds the same value.
        /// </summary>
        public bool UpdateKioskProperty(string key, string value)
        {
            var oldValue = GetKioskProperty(key);
            // Existence is judged by HasKey, so a key whose stored value is empty still counts
            // as present and takes the UPDATE branch below.
            var isExists = HasKey(key);
            if (isExists && value == oldValue)
            {
                Logger.InfoFormat("Свойство {0} не было измененно так как установленно такое же значение.", key);
                return false;
            }
            // The lookup above runs before this lock; GetKioskProperty takes the same lock itself,
            // and C# locks are re-entrant, so calling it inside the lock would also work.
            lock (locker)
            {
                using (
                    SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    using (
                        SQLiteCommand command =
                            new SQLiteCommand(
                                isExists
                                    ? "UPDATE KIOSK_PROPERTIES SET value = @value WHERE key = @key"
                                    : "INSERT INTO KIOSK_PROPERTIES (key, value) VALUES (@key, @value)",
                                Connection, transaction))
                    {
                        command.Parameters.Add("@key", DbType.String);
                        command.Parameters["@key"].Value = key;
                        command.Parameters.Add("@value", DbType.String);
                        command.Parameters["@value"].Value = value;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole property set: all rows are deleted, each pair is inserted, and the
        /// transaction commits once at the end. If any statement throws, the transaction is
        /// disposed without Commit and rolled back, so the old set stays. An empty dictionary
        /// leaves the table empty.
        /// </summary>
        public void UpdateKioskProperties(IDictionary<string, string> properties)
        {
            lock (locker)
            {
                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM KIOSK_PROPERTIES", Connection, transaction))
                        command.ExecuteNonQuery();
                    foreach (var kvp in properties)
                    {
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO KIOSK_PROPERTIES (key, value) VALUES (@key, @value)", Connection, transaction))
                        {
                            command.Parameters.Add("@key", DbType.String);
                            command.Parameters["@key"].Value = kvp.Key;
                            command.Parameters.Add("@value", DbType.String);
                            command.Parameters["@value"].Value = kvp.Value;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the stored map, decodes its base64 text back to bytes and deserialises them with
        /// ArchiverSerializer; it returns null when no mapData row exists.
        /// </summary>
        public Garvifen.Common.BusinessObjects.Map.KioskMap MapData
        {
            get
            {
                KioskMap map = null;
                using (var command = new SQLiteCommand("SELECT value FROM CONFIG WHERE key = 'mapData' LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            map = ArchiverSerializer.ExtractObject<KioskMap>(Convert.FromBase64String(reader.GetString(reader.GetOrdinal("value"))));
                    }
                }
                return map;
            }
        }

        /// <summary>
        /// Replaces the map in one command with two statements: delete any mapData row, then insert
        /// the new one, so at most one row remains. The bytes are stored as base64 text, the form
        /// the MapData getter decodes.
        /// </summary>
        public void SetMapData(byte[] data)
        {
            using (var command = new SQLiteCommand("DELETE FROM CONFIG WHERE key = @key; INSERT INTO CONFIG(key,value) VALUES(@key,@value)", Connection))
            {
                command.Parameters.Add("@key", DbType.String).Value = "mapData";
                command.Parameters.Add("@value", DbType.String).Value = Convert.ToBase64String(data);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the Encashmentor property as an integer and casts it to Collector; when the key is
        /// missing or reading fails, it returns Collector.Original.
        /// </summary>
        public Collector GetKioskCollector()
        {
            lock (locker)
            {
                try
                {
                    using (var command = new SQLiteCommand("SELECT value FROM KIOSK_PROPERTIES Where key = 'Encashmentor'", Connection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                // The cast does not check the number against Collector's defined
                                // members, so any stored integer comes back as a Collector value.
                                return (Collector)DBValueHelper.SafeValue<int>(reader, "value");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }
                return Collector.Original;
            }
        }

        /// <summary>
        /// Returns true when at least one row has the key, even if its value is empty; errors are
        /// logged and give false.
        /// </summary>
        public bool HasKey(string key)
        {
            lock (locker)
            {
                try
                {
                    using (var command = new SQLiteCommand("SELECT key FROM KIOSK_PROPERTIES Where key=@key", Connection))
                    {
                        command.Parameters.AddWithValue("@key", key);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            return (reader.HasRows);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }
                return false;
            }
        }

        /// <summary>
        /// Records a new kiosk lock with an empty value; it starts open because time_closed is not
        /// set here.
        /// </summary>
        public void InsertKioskLock(long kioskLockId, int servId)
        {
            lock (locker)
            {
                const string query = @"INSERT INTO KIOSK_LOCKS (kiosk_lock_id, kiosk_lock_value, serv_id) VALUES (@kiosk_lock_id, @kiosk_lock_value, @serv_id)";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    // The id is bound as a Double; NotClosedKioskLocks casts it back to integer
                    // when reading.
                    command.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLockId;
                    command.Parameters.Add("@kiosk_lock_value", DbType.String).Value = string.Empty;
                    command.Parameters.Add("@serv_id", DbType.Int32).Value = servId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Closes every open lock at once and returns how many rows were closed; 0 means none were
        /// open.
        /// </summary>
        public int CloseAllKioskLocks()
        {
            lock (locker)
            {
                const string query = @"UPDATE KIOSK_LOCKS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL";

                using (var comm = new SQLiteCommand(query, Connection))
                {
                    return comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the locks that are already closed but still have need_send = 1, which are the
        /// closures still waiting to be reported; the list is empty when there are none.
        /// </summary>
        public IList<KioskLosk> NotClosedKioskLocks
        {
            get
            {
                // The cast turns the stored id back into an integer so it can be read as a long;
                // serv_id is selected but is not copied into the result.
                const string query = @"select cast(kl.[kiosk_lock_id] as integer) as kiosk_lock_id, kl.[kiosk_lock_value], kl.[serv_id] from " +
                                     @" [KIOSK_LOCKS] as kl where kl.[need_send] = 1 and " +
                                     "  time_closed is not null";
                var list = new List<KioskLosk>();
                using (var command = new SQLiteCommand(query, Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var item = new KioskLosk
                                {
                                    kioskLockId = DBValueHelper.SafeValue<long>(reader, "kiosk_lock_id"),
                                    kioskLockValue = DBValueHelper.SafeValue<string>(reader, "kiosk_lock_value")
                                };
                                list.Add(item);
                            }
                        }
                        return list;
                    }
                }
            }
        }

        /// <summary>
        /// Sets time_closed to now, overwriting any earlier close time; the row is then listed by
        /// NotClosedKioskLocks if its need_send is 1.
        /// </summary>
        public void MarkKioskLockNeedToClose(double kioskLoskId)
        {
            lock (locker)
            {
                const string query = @"UPDATE KIOSK_LOCKS SET         time_closed = CURRENT_TIMESTAMP WHERE (kiosk_lock_id = @kiosk_lock_id)";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLoskId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears need_send so the lock leaves the pending list; ifnull keeps an existing close
        /// time and fills in the current time only if the lock was still open.
        /// </summary>
        public void MarkKioskLockAsSent(long kioskLoskId)
        {
            lock (locker)
            {
                const string query = @"UPDATE KIOSK_LOCKS SET need_send = 0, " +
                                     @"        time_closed = ifnull(time_closed, CURRENT_TIMESTAMP) WHERE (kiosk_lock_id = @kiosk_lock_id)";
                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLoskId;
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
