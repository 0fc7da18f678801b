/*
 * Reads and writes the kiosk's local SQLite database through ADO.NET commands on Connection. It
 * covers service addresses and their reachability, an event log of failed service-menu logins,
 * locks and unlocks, advertising banners with their multimedia rows, per-denomination banknote
 * acceptance flags, and cash cassettes with their banknote counts. The methods that replace a
 * whole list (addresses, banners, bill acceptance) delete the table and reinsert rows inside one
 * transaction, so a failure before Commit leaves the old rows in place. Lockout state is read back
 * from the newest matching EVENT_LOG row of the last 120 minutes, which SaveEvent wrote earlier. A
 * cassette's life runs OpenCassette, then banknote rows in BILLS carrying its cass_id, then
 * CloseCassette, which stamps the newest open row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Garvifen.Common.BusinessObjects;
using Interfaces.Authorizer;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Event;
using AuthorizeLocker;
using SettingsConfig;
using Interfaces;
using Banner = Garvifen.Common.BusinessObjects.Banner;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Класс реализующий непосредственную работу по 
    /// сохранениб данных терминала в локальной базе данных
    /// </summary>
    internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager,
                                            IDBBannerManager,
                                             IDBBillsManager, IDBCassetteManager,
                                            IDBKioskDeviceManager, IDBEventManager, IExecuteQuery,
                                            IDBKioskData,
                                            IDBKioskLockManager, IDBLanguageManager,
                                            IDBLogsManager, IDBMultimediaManager, IDBPaymentContext,
                                            IDBPaymentManager, IDBAdvertisementManager, IDBRequestCacheManager,
                                            IRestoreDatabasePassword, IDBServiceManager, IDBSettingsConfig,
                                            IDBStatisticManager, IDBSurveyManager, IDBTrafficManager,
                                            IDBUserManager, ITerminalDbLayer, IDBManager, IInitializable,
                                            IDBTerminalDataProvider, IDBKioskEventManager
    {
        /// <summary>
        /// Контекст. Хранится всегда локально
        /// </summary>
        private static INCPContext _ncpContext;
        private static Settings _settings;
        private string connectionString;
       

        private string standartConnectionString;


        private static SQLiteConnection connection;

        /// <summary>
        /// имя файла БД
        /// </summary>
        public const string FileName = "terminaldb.db";

        /// <summary>
        /// имя сервера для подключения к БД
        /// </summary>
        public const string ProjectName = "Dispatcher";

        #region Возвращает количество доступных сервисных адресов сервера

        /// <summary>
        /// Counts every ADDRESSES row, whatever its service type. SQLite returns COUNT(*) as a
        /// 64-bit integer, which is why the scalar is unboxed straight to long.
        /// </summary>
        public long AddressesCount
        {
            get
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) as count FROM ADDRESSES", Connection))
                {
                    return (long)cmd.ExecuteScalar();
                }
            }
        }

        #endregion

        #region Возвращает список сервисных адресов сервера

        /// <summary>
        /// Получить список сервисных адресов сервера
        /// </summary>
        /// <param name="type">тип сервисв</param>
        /// <returns>Список сервисных адресов сервера</returns>
        public Address[] GetAddressesList(ServiceTypes type)
        {
            List<Address> list = new List<Address>();
            // Reading runs under locker, the same object that UpdateServerAddressState and
            // RefreshAddressesList lock. A list is therefore never read while a
            // delete-and-reinsert is half done.
            lock (locker)
            {

                // Reachable rows come first, because reachable descending puts 1 before 0 and
                // SQLite sorts NULL as lowest, so an unknown state lands last; ties then go by
                // ascending priority. For example, a reachable address of priority 5 is listed
                // before an unreachable one of priority 1.
                using (
                    SQLiteCommand cmd =
                        new SQLiteCommand(
                            "SELECT ROWID, name, uri, reachable, service_type, dns_identity, priority FROM ADDRESSES WHERE service_type=@Type order by reachable desc, priority",
                            Connection))
                {
                    // The enum is bound as its integer value so it compares with the stored
                    // service_type number.
                    cmd.Parameters.AddWithValue("@Type", (int)type);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ROWID is SQLite's built-in row key. RefreshAddressesList writes
                            // Address.Id into it, so the id read here is the one the server list
                            // supplied.
                            long id = DBValueHelper.SafeValue<long>(reader, "ROWID");
                            string name = DBValueHelper.SafeValue<string>(reader, "name");
                            string uri = DBValueHelper.SafeValue<string>(reader, "uri");
                            ServiceTypes serviceType = DBValueHelper.SafeValue<ServiceTypes>(reader, "service_type");
                            // Reachability is taken as bool?, so an Address can carry an unknown
                            // state as well as true or false.
                            bool? isReachable = DBValueHelper.SafeValue<bool?>(reader, "reachable");
                            string dnsIdentity = DBValueHelper.SafeValue<string>(reader, "dns_identity");
                            int priority = DBValueHelper.SafeValue<int>(reader, "priority");
                            list.Add(new Address(id, name, uri, serviceType, isReachable, dnsIdentity, priority));
                        }

                    }
                }

            }
            // An empty array, not null, comes back when no address of the requested type exists.
            return list.ToArray();
        }

        #endregion

        #region Обновляет состояние доступности сервисного адреса сервера

        /// <summary>
        /// Обновить состояние адреса
        /// </summary>
        /// <param name="address">Обновлённый адрес</param>
        public void UpdateServerAddressState(Address address)
        {
            // The lock orders this write with list reads and refreshes. The row is matched by
            // ROWID, i.e. the Id the address was loaded with. If a later RefreshAddressesList
            // dropped that Id, the UPDATE matches no row and raises no error.
            lock (locker)
            {

                using (
                    SQLiteCommand cmd = new SQLiteCommand("UPDATE ADDRESSES SET reachable = @Reachable WHERE ROWID == @Id",
                                                          Connection))
                {
                    cmd.Parameters.AddWithValue("@Reachable", address.Reachable);
                    cmd.Parameters.AddWithValue("@Id", address.Id);
                    cmd.ExecuteNonQuery();
                }

            }
        }

        #endregion

        #region Обновляет список сервисных адресов сервера

        /// <summary>
        /// Обновить список серсивных адресов сервера
        /// </summary>
        /// <param name="addresses">Новый список адресов</param>
        /// <exception cref="ArgumentNullException">Не может быть пустым значением</exception>
        public void RefreshAddressesList(IList<Address> addresses)
        {
            // Only null is rejected. An empty list is accepted and simply clears the table.
            if (addresses == null)
            {
                throw new ArgumentNullException("addresses", "Не может быть пустым значением");
            }
            lock (locker)
            {
                // The delete and all inserts share one transaction. Readers that take locker never
                // see an empty or partial table. If an insert throws (for example, two addresses
                // with the same Id collide on ROWID), disposing the uncommitted transaction
                // restores the previous list.
                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    using (SQLiteCommand cmd_clear = new SQLiteCommand("DELETE FROM ADDRESSES", Connection, transaction))
                    {
                        cmd_clear.ExecuteNonQuery();
                    }
                    if (addresses.Count > 0)
                    {
                        foreach (Address address in addresses)
                        {
                            // ROWID is inserted explicitly so that the server's ids survive the
                            // refresh and UpdateServerAddressState can still find rows by
                            // Address.Id.
                            using (
                                SQLiteCommand cmd_add =
                                    new SQLiteCommand(
                                        "INSERT INTO ADDRESSES (ROWID, name, uri, reachable, service_type, dns_identity, priority) VALUES (@ROWID, @name, @uri, @reachable, @service_type, @dns_identity, @priority)",
                                        Connection, transaction))
                            {
                                cmd_add.Parameters.AddWithValue("@ROWID", address.Id);
                                cmd_add.Parameters.AddWithValue("@name", address.Name);
                                cmd_add.Parameters.AddWithValue("@uri", address.Uri);
                                cmd_add.Parameters.AddWithValue("@reachable", address.Reachable);
                                cmd_add.Parameters.AddWithValue("@service_type", address.Type);
                                cmd_add.Parameters.AddWithValue("@dns_identity", address.DnsIdentity);
                                cmd_add.Parameters.AddWithValue("@priority", address.Priority);
                                cmd_add.ExecuteNonQuery();
                            }
                        }
                    }
                    // Until this commit, the delete above is visible only inside the transaction.
                    transaction.Commit();
                }
            }
        }
        #endregion

        //IDBAuthorize members
        #region Подсчитывает количество не успешных попыток входа в сервисное меню

        /// <summary>
        /// Количество неудачных авторизаций в период с заданной даты по текущую
        /// </summary>
        public Int32 GetFailedAttempts(DateTime dateLookFrom)
        {
            // ConvertTimeToUtc treats a Local or Unspecified value as local time. The UTC result
            // is compared with time_occured, the same basis the other queries use when they
            // compare against SQLite's datetime('now'), which is UTC.
            DateTime dateLookFromUTC = TimeZoneInfo.ConvertTimeToUtc(dateLookFrom);

            // Only SoftwareAuthorizationFailure rows strictly after the given moment are counted. For
            // example, with attempts logged at 10:00, 10:05 and 10:10 and dateLookFrom 10:05, the
            // result is 1.
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(event_log_id) " +
                                                  "FROM EVENT_LOG " +
                                                  "WHERE (time_occured > @date_look_from) AND (event_id = @event_id)", Connection))
            {
                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.SoftwareAuthorizationFailure;

                command.Parameters.Add("@date_look_from", DbType.DateTime);
                command.Parameters["@date_look_from"].Value = dateLookFromUTC;

                // COUNT comes back as a 64-bit value and is narrowed to Int32 here.
                return Convert.ToInt32(command.ExecuteScalar());

            }
        }

        #endregion

        #region Возвращает время последней неудачной попытки войти в сервисное меню

        /// <summary>
        /// Возвращает время последней неудачной попытки за последние 2 часа
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastFailedAuthorizeAttempt()
        {

            // The window is fixed at 120 minutes before SQLite's current UTC time and does not
            // depend on any setting. max() always yields a single value, which is NULL when no
            // attempt matches.
            using (SQLiteCommand command =
                new SQLiteCommand(
                    "SELECT max(time_occured) FROM EVENT_LOG WHERE (time_occured > datetime('now','-120 minutes')) AND (event_id = @event_id)",
                    Connection))
            {

                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.SoftwareAuthorizationFailure;
                var obj = command.ExecuteScalar();//returns object
                // An empty aggregate arrives as DBNull.Value, so this check sends the no-attempt
                // case to the exception below.
                if (obj != null && obj != DBNull.Value)
                {
                    // The stored UTC time is converted back to the machine's local time before it
                    // is returned.
                    return
                        TimeZoneInfo.ConvertTimeFromUtc(
                            Convert.ToDateTime(command.ExecuteScalar()),
                            TimeZoneInfo.Local);
                }
                // The exception, not a sentinel value, is how a caller learns that no failed
                // attempt was logged in the last two hours, so callers have to treat it as a
                // normal outcome.
                throw new NullReferenceException("There is no any attempts for 2hrs period in database");

            }

        }

        #endregion

        #region Возвращает информацию о последней блокировке

        /// <summary>
        /// Finds the newest SoftwareAuthorizationBlocked event of the last 120 minutes and rebuilds a ServiceMenuLocker
        /// from its local time and the number that CreateLock stored. It returns null when there is
        /// nothing to rebuild.
        /// </summary>
        public ILock GetLastLocker()
        {
            // bin_data is a bare column next to max(). SQLite takes such a column from the row
            // that holds the maximum, so the number returned belongs to the latest lock.
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT max(time_occured) as time_occured, bin_data FROM EVENT_LOG WHERE (time_occured > datetime('now','-120 minutes')) AND (event_id = @event_id)", Connection))
            {
                cmd.Parameters.Add("@event_id", DbType.Int32);
                cmd.Parameters["@event_id"].Value = EventCode.SoftwareAuthorizationBlocked;

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    reader.Read();

                    // With no lock in the window, the single aggregate row holds a NULL time, and
                    // null is returned to mean that no lock is recorded.
                    if (reader.IsDBNull(reader.GetOrdinal("time_occured")))
                    {
                        return null;
                    }

                    DateTime limitTime = reader.GetDateTime(reader.GetOrdinal("time_occured"));
                    limitTime = TimeZoneInfo.ConvertTimeFromUtc(limitTime, TimeZoneInfo.Local);

                    // A lock row without bin_data also gives null rather than a lock with a
                    // default number.
                    if (reader.IsDBNull(reader.GetOrdinal("bin_data")))
                    {
                        return null;
                    }
                    // bin_data is the decimal text that CreateLock wrote through int.ToString,
                    // parsed back as Int16. For example, "3" becomes 3. Text above 32767 would
                    // throw OverflowException out of this method.
                    Int16 binData = Convert.ToInt16(reader.GetString(reader.GetOrdinal("bin_data")));
                    int number = Convert.ToInt16(binData);
                    return new ServiceMenuLocker(limitTime, number);
                }
            }
        }

        #endregion

        #region Возвращает информацию о последней разблокировке

        /// <summary>
        /// Mirrors GetLastLocker for SoftwareAuthorizationUnlocked events and returns a ServiceMenuUnlocker holding
        /// the unlock's local time and its stored duration.
        /// </summary>
        public IUnlock GetLastUnlocker()
        {
            // The window bound uses >= where GetLastLocker uses >, so an unlock exactly 120
            // minutes old is still found here.
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT max(time_occured) as time_occured, bin_data FROM EVENT_LOG WHERE (time_occured >= datetime('now','-120 minutes')) AND (event_id = @event_id)", Connection))
            {
                cmd.Parameters.Add("@event_id", DbType.Int32);
                cmd.Parameters["@event_id"].Value = EventCode.SoftwareAuthorizationUnlocked;

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    reader.Read();

                    if (reader.IsDBNull(reader.GetOrdinal("time_occured")))
                    {
                        return null;
                    }

                    DateTime limitTime = reader.GetDateTime(reader.GetOrdinal("time_occured"));
                    limitTime = TimeZoneInfo.ConvertTimeFromUtc(limitTime, TimeZoneInfo.Local);

                    // A missing bin_data gives duration 0 instead of a null result. Stored text is
                    // parsed as Int16 and widened to int.
                    int duration = reader.IsDBNull(reader.GetOrdinal("bin_data")) ? 0 : Convert.ToInt16(reader.GetString(reader.GetOrdinal("bin_data")));

                    return new ServiceMenuUnlocker(limitTime, duration);
                }
            }
        }

        #endregion

        #region Работает с таблицей запросов авторизации EventLog таблица

        #region Сохраняет событие сервисного меню в лог таблице

        /// <summary>
        /// This single insert backs SaveAttempt, CreateLock and CreateUnlock. Source and code enums
        /// are stored as their integer values, and the insert does not set time_occured itself.
        /// </summary>
        private void SaveEvent(EventSource eventSource, EventCode eventCode, string binData)
        {
            int source = Convert.ToInt32(eventSource);
            int code = Convert.ToInt32(eventCode);
            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO EVENT_LOG (event_src_id, event_id, bin_data) " +
                                                  "VALUES (@event_src_id, @event_id, @bin_data)", Connection))
            {
                command.Parameters.Add("@event_src_id", DbType.Int32);
                command.Parameters["@event_src_id"].Value = source;

                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = code;

                command.Parameters.Add("@bin_data", DbType.String);
                // Null or empty text is stored as NULL. GetLastLocker reads NULL as a lock without
                // a number and returns null, and GetLastUnlocker reads it as duration 0.
                command.Parameters["@bin_data"].Value = !string.IsNullOrEmpty(binData) ? (object)binData : DBNull.Value;
                command.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Сохраняет неуспешную попытку авторизоваться как сотррудник в таблице EVENT_LOG
        /// </summary>
        /// <param name="binData">инфо</param>
        public void SaveAttempt(string binData)
        {
            // Each failed service-menu login becomes one EVENT_LOG row, which GetFailedAttempts
            // counts and GetLastFailedAuthorizeAttempt dates.
            SaveEvent(EventSource.ServiceMenu, EventCode.SoftwareAuthorizationFailure, binData);
        }

        /// <summary>
        /// Сохрняет блокировку сервисного меню
        /// </summary>
        public void CreateLock(int number)
        {
            // The number is stored as decimal text, which GetLastLocker later parses back as
            // Int16.
            SaveEvent(EventSource.ServiceMenu, EventCode.SoftwareAuthorizationBlocked, number.ToString());
        }

        /// <summary>
        /// Сохраняет разблокировку
        /// </summary>
        public void CreateUnlock(int duration)
        {

            // The duration is stored as decimal text, which GetLastUnlocker parses back as Int16.
            SaveEvent(EventSource.ServiceMenu, EventCode.SoftwareAuthorizationUnlocked, duration.ToString());
        }

        #endregion

        //IDBBanners members
        #region Возвращает список баннеров

        /// <summary>
        /// Получает список баннеров
        /// </summary>
        public List<Banner> Banners
        {
            // Each banner is joined to its MULTIMEDIA row by multimedia_id. The comma join acts as
            // an inner join, so a banner whose multimedia row is missing is left out of the list.
            get
            {
                List<Banner> banners = new List<Banner>();
                using (
                    SQLiteCommand command =
                        new SQLiteCommand(
                            //              0             1              2                    3           4
                            "SELECT    b.banner_id, \r\n" +
                            "                            b.reference_type, \r\n" +
                            "                            b.reference_object_id, \r\n" +
                            "                            b.banner_type,   \r\n" +
                            "                            b.show_mode,\r\n" +
                            //               5                  6                     7                 8                   9
                            "                            m.[multimedia_id], \r\n" +
                            "                            m.[multimedia_type_id], \r\n" +
                            "                            m.[multimedia_catalog], \r\n" +
                            "                            m.[multimedia_md5], \r\n" +
                            "                            m.[multimedia_name]  \r\n" +
                            "                FROM        MULTIMEDIA AS m, \r\n" +
                            "                            BANNERS b" +
                            "\r\n                WHERE       m.multimedia_id = b.multimedia_id",
                            Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Enum columns hold the integer values that UpdateBanners writes and
                            // are cast back here. The nested Multimedia carries the image's
                            // catalog, name and MD5 as stored.
                            Banner banner = new Banner()
                            {
                                Id = DBValueHelper.SafeValue<int>(reader, "banner_id"),
                                ReferenceType = (ReferenceTypes)DBValueHelper.SafeValue<int>(reader, "reference_type"),
                                ReferenceObjectId = DBValueHelper.SafeValue<int>(reader, "reference_object_id"),
                                BannerType = DBValueHelper.SafeValue<BannerType>(reader, "banner_type"),
                                ShowMode = DBValueHelper.SafeValue<BannerShowMode>(reader, "show_mode"),
                                Image = new Multimedia
                                {
                                    MultimediaId = DBValueHelper.SafeValue<decimal>(reader, "multimedia_id"),
                                    MultimediaTypeId = DBValueHelper.SafeValue<decimal>(reader, "multimedia_type_id"),
                                    MultimediaCatalog = DBValueHelper.SafeValue<string>(reader, "multimedia_catalog"),
                                    MultimediaMd5 = DBValueHelper.SafeValue<string>(reader, "multimedia_md5"),
                                    MultimediaName = DBValueHelper.SafeValue<string>(reader, "multimedia_name"),
                                }
                            };
                            banners.Add(banner);

                        }
                        
                    }
                }
                return banners;
            }
        }


        #endregion

        #region Обновляет список баннеров
        /// <summary>
        /// Обновит список баннеров в локальной БД
        /// </summary>
        /// <param name="banners">Список баеров для обновления</param>
        public void UpdateBanners(IList<Banner> banners)
        {
            //Если список баннеров не задан или пустой, ничего не сохраняем
            if (banners == null || !banners.Any())
            {
                // Returning early keeps the stored banners, so an empty or null list from the
                // caller never clears the table, unlike RefreshAddressesList.
                return;
            }
            // The delete and the reinserts share one transaction. If any banner fails, disposing
            // the uncommitted transaction leaves the previous banners in place.
            using (SQLiteTransaction transaction = Connection.BeginTransaction())
            {
                using (SQLiteCommand command = new SQLiteCommand("DELETE FROM BANNERS", Connection, transaction))
                {
                    command.ExecuteNonQuery();
                }
                foreach (Banner banner in banners)
                {
                    // UpdateMultimedia receives the same transaction and runs before the banner
                    // insert, because Banners only returns a banner whose multimedia row exists.
                    UpdateMultimedia(banner.Image, transaction);

                    //insert
                    using (
                        SQLiteCommand command =
                            new SQLiteCommand(
                                "INSERT INTO BANNERS(banner_id,multimedia_id,reference_type,reference_object_id, banner_type, show_mode) " +
                                "VALUES(@banner_id, @multimedia_id, @reference_type, @reference_object_id, @banner_type, @show_mode)",
                                Connection, transaction))
                    {
                        command.Parameters.AddWithValue("@banner_id", banner.Id);
                        // banner.Image is dereferenced without a check, so every banner passed in
                        // needs an image.
                        command.Parameters.AddWithValue("@multimedia_id", banner.Image.MultimediaId);
                        command.Parameters.AddWithValue("@reference_type", (int)banner.ReferenceType);
                        command.Parameters.AddWithValue("@reference_object_id", banner.ReferenceObjectId);
                        command.Parameters.AddWithValue("@banner_type", (int)banner.BannerType);
                        command.Parameters.AddWithValue("@show_mode", (int)banner.ShowMode);
                        command.ExecuteNonQuery();
                    }
                }

                transaction.Commit();

            }
        }
        #endregion

        #region Обновляет информацию о разрешения/запрета принятия купюр по определенному номиналу
        /// <summary>
        /// Обновляет инфо по разрешенным или запрещенным купюрам
        /// на основе полученных данных
        /// и возвращает к-во обновленных записей
        /// </summary>
        /// <param name="infos">Информация</param>
        /// <returns>к-во обновленных записей</returns>
        public int UpdateBillAcceptInfos(List<BillAcceptInfo> infos)
        {
            // Any exception is logged and reported as 0 updated rows. Disposing the uncommitted
            // transaction then brings back the previous acceptance table.
            try
            {
                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    // The table is cleared even when infos is null. A null list therefore commits
                    // an empty table, which CanAcceptBill reads as accepting every denomination.
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM BILL_ACCEPT_INFO", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }
                    int result = 0;
                    if (infos != null)
                    {
                        // One insert command, bound to the same transaction, serves all rows.
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO BILL_ACCEPT_INFO(denomination,can_accept) "
                                    + "VALUES(@denomination, @canAccept);", Connection, transaction))
                        {
                            foreach (BillAcceptInfo info in infos)
                            {
                                command.Parameters.AddWithValue("@denomination", info.Denomination);
                                command.Parameters.AddWithValue("@canAccept", info.Allowed);
                                // result sums the rows affected by each insert; for example, three
                                // infos give 3 after a successful commit.
                                result += command.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return 0;
            }
        }

        /// <summary>
        /// Можно ли принимать купюры определенного номинала
        /// </summary>
        /// <param name="denomination">Номинал</param>
        /// <returns></returns>
        public bool CanAcceptBill(int denomination)
        {
            // Acceptance is the default. An unknown denomination (no row), a NULL flag and any
            // database error all return true; only a stored false blocks a banknote.
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(
                    "select can_accept from BILL_ACCEPT_INFO where denomination=@denomination;", Connection))
                {
                    command.Parameters.AddWithValue("@denomination", denomination);
                    // ExecuteScalar gives null when no row matches the denomination, which ends up
                    // as true through the ?? below.
                    bool? result = DBValueHelper.SafeObjValue<bool?>(command.ExecuteScalar());
                    return result ?? true;

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return true;
            }
        }
        #endregion

        //IDBCassetteManager members
        #region Работает с таблицей cassette_list

        /// <summary>
        /// Добавить новую кассету в список и вернуть её Id
        /// </summary>
        public long OpenCassette(int capacity, int kioskId)
        {
            // The id comes from DispatcherCommon.GetUniqueId for this kiosk rather than from
            // SQLite. The lock keeps creating the id and inserting the row as one step relative to
            // other callers that take locker. The new row has no removal time, which is what marks
            // it as open.
            lock (locker)
            {
                long id = DispatcherCommon.GetUniqueId(kioskId, true);
                using (SQLiteCommand command = new SQLiteCommand("INSERT INTO CASSETTES (cass_id, capacity) VALUES (@cass_id, @capacity)", Connection))
                {
                    command.Parameters.Add("@cass_id", DbType.Int64);
                    command.Parameters["@cass_id"].Value = id;

                    command.Parameters.Add("@capacity", DbType.Int32);
                    command.Parameters["@capacity"].Value = capacity;

                    command.ExecuteNonQuery();
                }
                return id;
            }
        }

        /// <summary>
        /// Закрывает заданную кассету сотрудником и возвращает кассету
        /// </summary>
        public long CloseCassette(int userId, DateTime dateTime)
        {
            // Closes whichever cassette is the newest open one by cass_id, not one chosen by the
            // caller. With no open cassette, LastOpenCassetteId is 0, no row matches and 0 is
            // returned.
            lock (locker)
            {
                long cassetteId = LastOpenCassetteId;

                // The time_removed IS NULL condition keeps a cassette that is already closed from
                // being stamped a second time.
                using (SQLiteCommand command = new SQLiteCommand("UPDATE CASSETTES SET time_removed = @time, removed_by = @removed_by " +
                  "WHERE (cass_id = @cass_id AND time_removed IS NULL)", Connection))
                {
                    command.Parameters.Add("@removed_by", DbType.Int32);
                    command.Parameters["@removed_by"].Value = userId; 

                    command.Parameters.Add("@cass_id", DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassetteId;

                    command.Parameters.Add("@time", DbType.DateTime);
                    // new DateTime(dateTime.Ticks) drops the Kind, so the wall-clock value is
                    // stored as given, with no local-to-UTC conversion.
                    command.Parameters["@time"].Value = new DateTime(dateTime.Ticks);
                

                    command.ExecuteScalar();
                }
                return cassetteId;
            }
        }

        /// <summary>
        /// Возвращает список данных по кол-ву купюр для заданной кассеты
        /// </summary>
        public List<BillsInfo> GetCassetteBillsInfo(long cassetteId)
        {
            // Gives one entry per denomination present in BILLS for the cassette. For example,
            // notes of 100, 100 and 500 give {100: 2} and {500: 1}, and an unknown cassette gives
            // an empty list.
            List<BillsInfo> list = new List<BillsInfo>();

            using (SQLiteCommand command = new SQLiteCommand("SELECT denomination, COUNT(*) as count " +
                                                  "FROM BILLS WHERE cass_id = @cass_id GROUP BY denomination", Connection))
            {
                command.Parameters.Add("@cass_id", DbType.Int64);
                command.Parameters["@cass_id"].Value = cassetteId;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        BillsInfo info = new BillsInfo()
                        {
                            Denomination = DBValueHelper.SafeValue<int>(reader, "denomination"),
                            BillsCount = DBValueHelper.SafeValue<int>(reader, "count")
                        };
                        list.Add(info);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Возвращает список данных по кол-ву купюр для заданной кассеты
        /// </summary>
        public List<BillsInfo> GetCassetteBillsInfoEx(long cassetteId)
        {
            List<BillsInfo> list = new List<BillsInfo>();

            // Finds each banknote's currency through the service its payment was for: BILLS to
            // PAYMENTS to SERVICES to CURRENCIES. A note whose chain breaks at any step is not
            // counted, so totals can be lower than those of GetCassetteBillsInfo. The result is
            // ordered by currency id, then denomination.
            using (SQLiteCommand command = new SQLiteCommand("SELECT   BILLS.denomination,"+
                                                             "         COUNT(*) AS count,"+
                                                             "         CURRENCIES.currency_id,"+
                                                             "         CURRENCIES.currency_short_name,"+
                                                             "         CURRENCIES.currency_name "+
                                                             "FROM     BILLS"+ 
                                                             "         INNER JOIN PAYMENTS "+
                                                             "         ON   BILLS.pay_id = PAYMENTS.pay_id"+
                                                             "         INNER JOIN SERVICES "+
                                                             "         ON   PAYMENTS.serv_id = SERVICES.serv_id"+
                                                             "         INNER JOIN CURRENCIES "+
                                                             "         ON   SERVICES.currency_id = CURRENCIES.currency_id"+
                                                             " WHERE          cass_id = @cass_id"+
                                                             " GROUP BY BILLS.denomination, CURRENCIES.currency_short_name, CURRENCIES.currency_name, CURRENCIES.currency_id"+
                                                             " ORDER BY CURRENCIES.currency_id, BILLS.denomination", Connection))
            {
                command.Parameters.Add("@cass_id", DbType.Int64);
                command.Parameters["@cass_id"].Value = cassetteId;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            BillsInfo info = new BillsInfo()
                            {
                                Denomination = DBValueHelper.SafeValue<int>(reader, "denomination"),
                                BillsCount = DBValueHelper.SafeValue<int>(reader, "count"),
                                Currency = new Currency()
                                {
                                    CurrencyID = DBValueHelper.SafeValue<int>(reader, "currency_id"),
                                    CurrencyShortName = DBValueHelper.SafeValue<string>(reader, "currency_short_name"),
                                    CurrencyName = DBValueHelper.SafeValue<string>(reader, "currency_name")
                                }
                            };
                            list.Add(info);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Id последней открытой кассеты
        /// </summary>
        public long LastOpenCassetteId
        {
            get
            {
                // Takes the highest cass_id that has no removal time, so "last" means the largest
                // id, not the latest install time. 0 means no cassette is open.
                long id = 0;
                using (SQLiteCommand command = new SQLiteCommand("SELECT cass_id FROM CASSETTES WHERE (time_removed IS NULL) " +
                                                      "ORDER BY cass_id DESC LIMIT 1", Connection))
                {
                    object obj = command.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches, which leaves id at 0.
                    if (obj != null)
                    {
                        id = Convert.ToInt64(obj);
                    }
                }

                return id;
            }
        }

        /// <summary>
        /// Возвращает последнюю открытую кассету
        /// </summary>
        public Cassette LastOpenCassette
        {
            get
            {
                // Picks the same row as LastOpenCassetteId, but returns the whole cassette with
                // its per-denomination counts, or null when none is open.
                Cassette cassette = null;
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_removed IS NULL) " +
                     "ORDER BY cass_id DESC LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            cassette = new Cassette()
                            {
                                CassetteID = reader.GetInt64(reader.GetOrdinal("cass_id")),
                                TimeInstalled = reader.GetDateTime(reader.GetOrdinal("time_installed")),
                                TimeRemoved = DBValueHelper.SafeValue<DateTime?>(reader, "time_removed"),
                                Capacity = DBValueHelper.SafeValue<int>(reader, "capacity"),
                                RemovedBy = DBValueHelper.SafeValue<int?>(reader, "removed_by"),
                                BillsInfos = GetCassetteBillsInfo(DBValueHelper.SafeValue<long>(reader, "cass_id"))
                            };
                        }
                    }
                }
                return cassette;
            }
        }

        /// <summary>
        /// Takes the highest cass_id whether the cassette is open or closed, and gives 0 on an
        /// empty table.
        /// </summary>
        public long LastCasetteId
        {
            get
            {
                long id = 0;
                using (SQLiteCommand command = new SQLiteCommand("SELECT cass_id FROM CASSETTES " +
                                                      "ORDER BY cass_id DESC LIMIT 1", Connection))
                {
                    object obj = command.ExecuteScalar();
                    if (obj != null)
                    {
                        id = Convert.ToInt64(obj);
                    }
                }

                return id;
            }
        }

        /// <summary>
        /// Возвращает кассету, данные о которой не отосланы на сервер (InstalledCassette)
        /// </summary>
        public Cassette InstalledCassette
        {
            get
            {
                // Picks the oldest (smallest cass_id) cassette that has an install time but no
                // time_installed_sent. The same cassette keeps coming back until that column is
                // filled, so pending installations are handed out in id order. Banknote counts are
                // not loaded here.
                Cassette cassette = null;
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_installed_sent IS NULL " +
                    "AND time_installed IS NOT NULL) ORDER BY cass_id ASC LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            cassette = new Cassette()
                            {
                                CassetteID = reader.GetInt64(reader.GetOrdinal("cass_id")),
                                TimeInstalled = DBValueHelper.SafeValue<DateTime>(reader, "time_installed"),
                                TimeRemoved = DBValueHelper.SafeValue<DateTime?>(reader, "time_removed"),
                                Capacity = DBValueHelper.SafeValue<int>(reader, "capacity"),
                                RemovedBy = DBValueHelper.SafeValue<int?>(reader, "removed_by")
                            };
                        }
                    }
                }
                return cassette;
            }
        }

        /// <summary>
        /// Возвращает кассету, данные которой не отосланы на сервер (RemovedCassette) 
        /// </summary>
        public Cassette RemovedCassette
        {
            get
            {
                Cassette cassette = null;
                // Picks the oldest removed cassette whose removal has no time_removed_sent yet,
                // together with its banknote counts. It keeps returning the same cassette until
                // that column is filled.
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_removed_sent IS NULL " +
                    "AND time_removed IS NOT NULL) ORDER BY cass_id ASC LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            cassette = new Cassette()
                            {
                                CassetteID = reader.GetInt64(reader.GetOrdinal("cass_id")),
                                TimeInstalled = reader.GetDateTime(reader.GetOrdinal("time_installed")),
                                TimeRemoved = DBValueHelper.SafeValue<DateTime?>(reader, "time_removed"),
                                Capacity = DBValueHelper.SafeValue<int>(reader, "capacity"),
                                RemovedBy = DBValueHelper.SafeValue<int?>(reader, "removed_by"),
                                BillsInfos = GetCassetteBillsInfo(reader.GetInt64(reader.GetOrdinal("cass_id")))
                            };
                        }
                    }
                }
                return cassette;
            }
        }

        /// <summary>
        /// Picks the newest closed cassette by cass_id, with its per-denomination counts, or null
        /// if no cassette has ever been removed.
        /// </summary>
        public Cassette LastRemovedCassette
        {
            get
            {
                Cassette cassette = null;
                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_removed IS NOT NULL) " +
                    "ORDER BY cass_id DESC LIMIT 1", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            cassette = new Cassette()
                            {
                                CassetteID = reader.GetInt64(reader.GetOrdinal("cass_id")),
                                TimeInstalled = reader.GetDateTime(reader.GetOrdinal("time_installed")),
                                TimeRemoved = DBValueHelper.SafeValue<DateTime?>(reader, "time_removed"),
                                Capacity = DBValueHelper.SafeValue<int>(reader, "capacity"),
                                RemovedBy = DBValueHelper.SafeValue<int?>(reader, "removed_by"),
                                BillsInfos = GetCassetteBillsInfo(reader.GetInt64(reader.GetOrdinal("cass_id")))
                            };
                        }
                    }
                }
                return cassette;
            }
        }

        #endregion
    }
}
