/*
 * Keeps a kiosk's local SQLite database: it finds the file under the system drive, creates it from
 * a bundled template when missing, encrypts it with a key derived from the terminal certificate's
 * serial number, and re-keys it when the certificate changes. All queries share one lazily opened
 * connection built from connectionString, so every path that changes the key also rebuilds that
 * string and drops the cached connection. Writes, key changes, recreation and schema upgrades run
 * under locker. Schema upgrades apply numbered scripts one after another until the newest version.
 * Service-menu users are replaced as a whole set. A compatibility check matches the stored
 * terminal id and open-cassette owner against the caller's terminal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Enums;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Exceptions;

namespace Garvifen.Terminal.Modules
{
	internal partial class TerminalDbLayer
	{
		#region IDBServiceManager

		/// <summary>
		/// Replaces the whole USERS table with the given list in one transaction, under locker. A
		/// null list leaves the table untouched, while an empty list clears it. If any insert
		/// throws, Commit is never reached and disposing the transaction rolls it back, so the
		/// earlier rows survive.
		/// </summary>
		public void UpdateUsers(List<User> users)
		{
			lock (locker)
			{
				if (users == null) return;
				using (SQLiteTransaction trans = Connection.BeginTransaction())
				{
					using (SQLiteCommand command = new SQLiteCommand("DELETE FROM USERS", Connection, trans))
					{
						command.ExecuteNonQuery();
					}

					foreach (var user in users)
					{
						using (var command = new SQLiteCommand(@"INSERT INTO USERS (user_id, user_name, user_login, user_pass_servicemenu, user_mail,user_group_profile_id) VALUES (@user_id, @user_name, @user_login, @user_pass_servicemenu, @user_mail,@user_group_profile_id)", Connection, trans))
						{
							command.Parameters.Add("@user_id", DbType.Int32);
							command.Parameters["@user_id"].Value = user.UserID;
							command.Parameters.Add("@user_name", DbType.String);
							// Null or empty names are stored as NULL, never as an empty string.
							command.Parameters["@user_name"].Value = !string.IsNullOrEmpty(user.UserName) ? user.UserName : (object) DBNull.Value;
							command.Parameters.Add("@user_login", DbType.String);
							command.Parameters["@user_login"].Value = user.UserLogin;
							command.Parameters.Add("@user_pass_servicemenu", DbType.String);
							command.Parameters["@user_pass_servicemenu"].Value = user.UserPassword;
							command.Parameters.Add("@user_group_profile_id", DbType.Int32);
							// A missing group profile id becomes NULL; DBNull is needed because a
							// null parameter value cannot carry a nullable's absence here.
							command.Parameters["@user_group_profile_id"].Value = user.UserGroupProfileId ?? (object) DBNull.Value;
							// AddWithValue lets the provider infer the type; the order of
							// parameters does not matter because they bind by name.
							command.Parameters.AddWithValue("@user_mail", user.UserMail);
							command.ExecuteNonQuery();
						}
					}
					trans.Commit();
				}
			}
		}

		/// <summary>
		/// Any query failure is logged and reported as 0, so 0 means either no rows or a failed
		/// query. This getter reads under locker, so it does not see a users update half done.
		/// </summary>
		public int ServiceUsersCount
		{
			get
			{
				try
				{
					lock (locker)
					using (var command = new SQLiteCommand("SELECT count(1) FROM USERS", Connection))
					{
						return Convert.ToInt32(command.ExecuteScalar());
					}
				}
				catch (Exception exception)
				{
					Logger.Error(exception.Message, exception);
					return 0;
				}
			}
		}

		/// <summary>
		/// ExecuteScalar returns null when no profile row matches, which the cast turns into a null
		/// result. Any exception, including a failed cast, is logged and yields false.
		/// </summary>
		public bool? IsOnlySurvey(int? userGroupId)
		{
			try
			{
				using (var command = new SQLiteCommand("SELECT is_only_survey FROM survey_profiles where user_group_profile_id = @user_group_profile_id", Connection))
				{
					command.Parameters.AddWithValue("user_group_profile_id", userGroupId);
					return (bool?) command.ExecuteScalar();
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception.Message, exception);
				return false;
			}
		}
		#endregion
		
		/// <summary>
		/// Opens the shared connection on first use with double-checked locking on
		/// connectionLocker. If Open throws, the error is only logged and the unopened object stays
		/// cached, which TestConnection detects through its State. Code that changes the key resets
		/// the field to null so the next access reopens with the new string.
		/// </summary>
		protected SQLiteConnection Connection
		{
			get
			{
				if (connection == null)
				{
					lock (connectionLocker)
					{
						if (connection == null)
						{
							try
							{
								connection = new SQLiteConnection(connectionString);
								connection.Open();
							}
							catch (Exception exception)
							{
								Logger.Error(exception.Message);
							}
						}
					}
				}
				return connection;
			}
		}

		#region Члены ITerminalDbLayer
		public static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("TerminalDbLayer");

		/// <summary>
		/// The database lives in ProjectName\Database on the system drive root, e.g. C:\ plus
		/// ProjectName plus Database when Windows is on C:. A SqliteCryptoExeption from setting up
		/// encryption leads to Recreate. Any other failure sets HasError, and the event is logged
		/// only when a terminal certificate is present.
		/// </summary>
		internal TerminalDbLayer()
		{
			var drive = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);
			dirName = Path.Combine(Path.Combine(drive, ProjectName), "Database");
			fullName = Path.Combine(dirName, FileName);
			try
			{
				CreateAndConnect();
				AddToEventLog(EventSource.DataBase, EventCode.DataBaseIsInitialized);
			}
			catch (SqliteCryptoExeption e)
			{
				Logger.Error(e.Message, e);
				Logger.Info("Не удалось подключиться и установить пароль на бд. Возможно мошенничество. БД будет пересоздана.");
				Recreate();
				AddToEventLog(EventSource.DataBase, EventCode.DataBaseCracking, "БД будет пересоздана.");
			}
			catch (Exception e)
			{
				HasError = true;
				if (Certificates.GetTerminalCertificate() != null)
				{
					AddToEventLog(EventSource.DataBase, EventCode.DataBaseError, e.Message);
				}
			}
		}

		/// <summary>
		/// Runs once until Uninitialize clears IsInitialized. With a certificate and an existing
		/// file, it first opens with the keyed string. If that fails, it opens with the
		/// passwordless string and encrypts. A new file is copied from the template and encrypted
		/// unless the certificate is absent. Without a certificate, an existing file is only
		/// probed, and a failed probe is just logged.
		/// </summary>
		private void CreateAndConnect()
		{
			var isCertificateAbcent = false;
			if (IsInitialized) return;
			Logger.Info("Инициализация модуля...");
			Logger.Info("Проверка сущестования БД...");
			X509Certificate2 cert = Certificates.GetTerminalCertificate();
			if (cert == null)
			{
				Logger.Info("Сертификат для терминала не загружен");
				isCertificateAbcent = true;
			}
			else
			{
				cryptoDatabasePassword = AESCrypto.AES.GetEncryptDatabaseKey(cert.SerialNumber);
			}

			// FailIfMissing makes opening an absent file fail instead of creating an empty one.
			// The standard string opens an unencrypted file, and the keyed string opens one
			// encrypted with cryptoDatabasePassword.
			standartConnectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True", fullName, Settings.DbCachePages);
			connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);
			if (Exists)
			{
				Logger.Info("БД существует");
				if (isCertificateAbcent)
				{
					try
					{
						ConnectWitoutPassword();
					}
					catch (SqliteCryptoExeption e)
					{
						Logger.Error(e.Message, e);
					}
				}
				else
				{
					try
					{
						// Succeeds when the file is already encrypted with this certificate's key;
						// ChangePassword then rewrites it with the same key.
						SetPassword(cryptoDatabasePassword, connectionString);
					}
					catch (SqliteCryptoExeption e)
					{
						Logger.Error(e.Message, e);
						Logger.InfoFormat("Попытка подключения к бд со стандартной строкой подключения");
						// Fallback for a file still unencrypted, such as a fresh template. If this
						// second attempt throws, the exception reaches the constructor.
						SetPassword(cryptoDatabasePassword, standartConnectionString);
						Logger.InfoFormat("Подключение со стандартной строкой успешно.");
					}
				}
			}
			else
			{
				Logger.Info("Создание новой БД...");
				Create();
				if (!isCertificateAbcent)
				{
					Logger.InfoFormat("Попытка подключения к бд со стандартной строкой подключения");
					SetPassword(cryptoDatabasePassword, standartConnectionString);
					Logger.InfoFormat("Подключение со стандартной строкой успешно.");
				}
				Logger.Info("Новая БД создана");
			}
			// VACUUM goes through the Connection property and so uses the keyed connectionString.
			// Because Vacuum rethrows, a failure here leaves IsInitialized false.
			Vacuum();
			IsInitialized = true;
			Logger.Info("Инициализация модуля выполнена");
		}

		/// <summary>
		/// Probes whether the file opens without a key. Reading sqlite_master forces SQLite to
		/// parse the schema, so an encrypted file fails here rather than at Open. SQLite errors
		/// become SqliteCryptoExeption, which CreateAndConnect only logs.
		/// </summary>
		private void ConnectWitoutPassword()
		{
			Logger.InfoFormat("Проверка  соединения с БД без пароля");
			try
			{
				using (var conn = new SQLiteConnection(standartConnectionString))
				{
					conn.Open();
					using (var command = new SQLiteCommand(conn))
					{
						command.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'table'";
						command.ExecuteNonQuery();
					}
				}
			}
			catch (SQLiteException e)
			{
				throw new SqliteCryptoExeption("Не удалось подключиться к базе данных без пароля.", e);
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				throw new Exception("Произошла непредвиденная ошибка.", e);
			}
			Logger.InfoFormat("Соединение успешно.");
		}

		/// <summary>
		/// Uses its own short-lived connection so the shared one is untouched, sets the key, then
		/// disposes. SQLite errors become SqliteCryptoExeption, which callers treat as grounds to
		/// recreate the file. The success event is written only after the key is set.
		/// </summary>
		private void SetPassword(string password, string conString)
		{
			Logger.InfoFormat("Установка пароля на БД");
			try
			{
				using (var conn = new SQLiteConnection(conString))
				{
					conn.Open();
					conn.ChangePassword(password);
				}
			}
			catch (SQLiteException e)
			{
				throw new SqliteCryptoExeption("Не удалось установить пароль на БД.", e);
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				throw new Exception("Произошла непредвиденная ошибка.", e);
			}
			AddToEventLog(EventSource.DataBase, EventCode.DataBaseSetPassword);
			Logger.InfoFormat("Пароль на БД установлен");
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		public void Initialize()
		{
			
		}
		
		/// <summary>
		/// Деинициализация
		/// </summary>
		public void Uninitialize()
		{
			// Does nothing unless initialized. The connection is disposed and the field cleared so
			// the next Connection access opens a fresh one.
			if (!IsInitialized) return;
			Logger.Info("Деинициализация модуля...");
			try
			{
				if (Connection != null)
				{
					Connection.Dispose();
					connection = null;
					CloseLog4NetDbAppenders();
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
			}
			IsInitialized = false;
			Logger.Info("Деинициализация модуля выполнена");
		}
		/// <summary>
		/// Закрытие потоков log4net
		/// </summary>
		private static void CloseLog4NetDbAppenders()
		{
			// Exact type comparison, so subclasses of AdoNetAppender are not closed.
			foreach (var appender in log4net.LogManager.GetRepository().GetAppenders().Where(x => x.GetType().Equals(typeof(log4net.Appender.AdoNetAppender))))
			{
				appender.Close();
			}
		}
		public InitializePriority InitPriority
		{
			get { return InitializePriority.Low; }
		}

		public bool HasError { get; set; }
		public string ErrorMessage { get; set; }
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Ужатие БД
		/// </summary>
		public void Vacuum()
		{
			try
			{
				Logger.Debug("Сжатие локальной БД...");
				// VACUUM rebuilds the whole file, and SQLite refuses it while a transaction is
				// open on this connection.
				using (SQLiteCommand command = new SQLiteCommand("VACUUM", Connection))
				{

					command.ExecuteNonQuery();
				}
				Logger.Debug("Локальная БД сжата");
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				throw new Exception(ex.Message);
			}
		}
		/// <summary>
		/// Проверка наличия БД
		/// </summary>
		public bool Exists
		{
			get { return File.Exists(fullName); }
		}
		/// <summary>
		/// Создание БД из файла-заготовки
		/// </summary>
		public void Create()
		{
			// FileMode.Create truncates any existing file before the template bytes are written.
			// The hidden and system attributes go on the directory only when it is created here,
			// but always on the file.
			lock (locker)
			{
				if (!Directory.Exists(dirName))
				{
					var di = Directory.CreateDirectory(dirName);
					di.Attributes = di.Attributes | FileAttributes.Hidden | FileAttributes.System;
				}
				using (FileStream stream = new FileStream(fullName, FileMode.Create, FileAccess.ReadWrite))
					using (BinaryWriter binWriter = new BinaryWriter(stream))
						binWriter.Write(Properties.Resources.terminaldb);

				var fi = new FileInfo(fullName);
				fi.Attributes = fi.Attributes | FileAttributes.Hidden | FileAttributes.System;
			}
		}
		/// <summary>
		/// Создать базу данных изначальной версии
		/// </summary>
		public void Recreate(bool withoutCert = false)
		{
			// Uninitialize runs first so the cached connection releases the file before it is
			// moved. The previous file becomes a .bak copy, replacing any older backup. With
			// withoutCert the new template stays unencrypted; otherwise it is encrypted with the
			// current cryptoDatabasePassword.
			lock (locker)
			{
				Uninitialize();
				if (File.Exists(fullName))
				{
					string oldName = fullName + ".bak";
					File.Delete(oldName);
					File.Move(fullName, oldName);
				}
				Create();
				if (!withoutCert)
				{
					SetPassword(cryptoDatabasePassword, standartConnectionString);
				}
				// Initialized again, so that the next Uninitialize releases the new file.
				IsInitialized = true;
			}
		}
		public void TestConnection()
		{
			lock (locker)
			{
				// Fails both when no connection object exists and when one was cached after a
				// failed Open.
				if (Connection == null || Connection.State != ConnectionState.Open) throw new SQLiteException("SQLite Connection is not established");
			}
		}
		/// <summary>
		/// Opens the file with the key derived from the old serial, then re-keys it to the new
		/// certificate's serial. The re-keyed connection stays cached as the shared one. SQLite
		/// failures are rethrown as SqliteCryptoExeption; other failures are only logged.
		/// </summary>
		public void ChangePassword(string serial, X509Certificate2 cert)
		{
			lock (locker)
			{
				try
				{
					if (Connection != null)
					{
						Connection.Dispose();
						connection = null;
					}
					// Upper-casing the old serial puts it in the same form as
					// X509Certificate2.SerialNumber, which is an upper-case hex string, so the
					// same serial yields the same key.
					cryptoDatabasePassword = AESCrypto.AES.GetEncryptDatabaseKey(serial.ToUpperInvariant());
					connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);
					connection = new SQLiteConnection(connectionString);
					connection.Open();

					cryptoDatabasePassword = AESCrypto.AES.GetEncryptDatabaseKey(cert.SerialNumber);
					connection.ChangePassword(cryptoDatabasePassword);
					connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);
				}
				catch (SQLiteException e)
				{
					connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);
					throw new SqliteCryptoExeption("Не удалось подключиться и изменить пароль на бд. Возможно мошенничество. База данных будет пересоздана.", e);
				}
				catch (Exception e)
				{
					Logger.Error(e.Message);
				}
			}
		}
		
		/// <summary>
		/// Relies on the current connectionString still opening the file, then re-keys it to the
		/// key derived from the given certificate. connectionString is rebuilt after
		/// ChangePassword returns, or before a SQLite failure is rethrown.
		/// </summary>
		public void ChangePassword(X509Certificate2 cert)
		{
			lock (locker)
			{
				try
				{
					if (Connection != null)
					{
						Connection.Dispose();
						connection = null;
					}
					connection = new SQLiteConnection(connectionString);
					connection.Open();

					cryptoDatabasePassword = AESCrypto.AES.GetEncryptDatabaseKey(cert.SerialNumber);
					connection.ChangePassword(cryptoDatabasePassword);
					connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);

				}
				catch (SQLiteException e)
				{
					connectionString = String.Format("Data Source={0};PRAGMA cache_size={1};FailIfMissing=True;Password={2}", fullName, Settings.DbCachePages, cryptoDatabasePassword);
					throw new SqliteCryptoExeption("Не удалось подключиться и изменить пароль на бд. Возможно мошенничество. База данных будет пересоздана.", e);
				}
				catch (Exception e)
				{
					Logger.Error(e.Message);
				}
			}
		}


		/// <summary>
		/// Обновить структуру БД в соответствии с ее версией
		/// </summary>
		public void UpdateDbStructure(out int oldVersion, out int newVersion)
		{
			// Each case runs its script and falls through to the next, so any version from 1
			// upward climbs to 42. For example, version 39 runs Version39, Version40 and Version41
			// and reports 42. Version 0 or anything not listed runs nothing and reports the old
			// version. Each script commits on its own, so if one throws, the earlier steps stay
			// applied and the exception reaches the caller.
			lock (locker)
			{
				oldVersion = DbVersion;
				newVersion = oldVersion;
				switch (oldVersion)
				{
					case 1:
						UpdateDbStructureInternal(Properties.Resources.Version1, 2, out _, out newVersion);
						goto case 2;
					case 2:
						UpdateDbStructureInternal(Properties.Resources.Version2, 3, out _, out newVersion);
						goto case 3;
					case 3:
						UpdateDbStructureInternal(Properties.Resources.Version3, 4, out _, out newVersion);
						goto case 4;
					case 4:
						UpdateDbStructureInternal(Properties.Resources.Version4, 5, out _, out newVersion);
						goto case 5;
					case 5:
						UpdateDbStructureInternal(Properties.Resources.Version5, 6, out _, out newVersion);
						goto case 6;
					case 6:
						UpdateDbStructureInternal(Properties.Resources.Version6, 7, out _, out newVersion);
						goto case 7;
					case 7:
						UpdateDbStructureInternal(Properties.Resources.Version7, 8, out _, out newVersion);
						goto case 8;
					case 8:
						UpdateDbStructureInternal(Properties.Resources.Version8, 9, out _, out newVersion);
						goto case 9;
					case 9:
						UpdateDbStructureInternal(Properties.Resources.Version9, 10, out _, out newVersion);
						goto case 10;
					case 10:
						UpdateDbStructureInternal(Properties.Resources.Version10, 11, out _, out newVersion);
						goto case 11;
					case 11:
						UpdateDbStructureInternal(Properties.Resources.Version11, 12, out _, out newVersion);
						goto case 12;
					case 12:
						UpdateDbStructureInternal(Properties.Resources.Version12, 13, out _, out newVersion);
						goto case 13;
					case 13:
						UpdateDbStructureInternal(Properties.Resources.Version13, 14, out _, out newVersion);
						goto case 14;
					case 14:
						UpdateDbStructureInternal(Properties.Resources.Version14, 15, out _, out newVersion);
						goto case 15;
					case 15:
						UpdateDbStructureInternal(Properties.Resources.Version15, 16, out _, out newVersion);
						goto case 16;
					case 16:
						UpdateDbStructureInternal(Properties.Resources.Version16, 17, out _, out newVersion);
						goto case 17;
					case 17:
						UpdateDbStructureInternal(Properties.Resources.Version17, 18, out _, out newVersion);
						goto case 18;
					case 18:
						UpdateDbStructureInternal(Properties.Resources.Version18, 19, out _, out newVersion);
						goto case 19;
					case 19:
						UpdateDbStructureInternal(Properties.Resources.Version19, 20, out _, out newVersion);
						goto case 20;
					case 20:
						UpdateDbStructureInternal(Properties.Resources.Version20, 21, out _, out newVersion);
						goto case 21;
					case 21:
						UpdateDbStructureInternal(Properties.Resources.Version21, 22, out _, out newVersion);
						goto case 22;
					case 22:
						UpdateDbStructureInternal(Properties.Resources.Version22, 23, out _, out newVersion);
						goto case 23;
					case 23:
						UpdateDbStructureInternal(Properties.Resources.Version23, 24, out _, out newVersion);
						goto case 24;
					case 24:
						UpdateDbStructureInternal(Properties.Resources.Version24, 25, out _, out newVersion);
						goto case 25;
					case 25:
						UpdateDbStructureInternal(Properties.Resources.Version25, 26, out _, out newVersion);
						goto case 26;
					case 26:
						UpdateDbStructureInternal(Properties.Resources.Version26, 27, out _, out newVersion);
						goto case 27;
					case 27:
						UpdateDbStructureInternal(Properties.Resources.Version27, 28, out _, out newVersion);
						goto case 28;
					case 28:
						UpdateDbStructureInternal(Properties.Resources.Version28, 29, out _, out newVersion);
						goto case 29;
					case 29:
						UpdateDbStructureInternal(Properties.Resources.Version29, 30, out _, out newVersion);
						goto case 30;
					case 30:
						UpdateDbStructureInternal(Properties.Resources.Version30, 31, out _, out newVersion);
						goto case 31;
					case 31:
						UpdateDbStructureInternal(Properties.Resources.Version31, 32, out _, out newVersion);
						goto case 32;
					case 32:
						UpdateDbStructureInternal(Properties.Resources.Version32, 33, out _, out newVersion);
						goto case 33;
					case 33:
						UpdateDbStructureInternal(Properties.Resources.Version33, 34, out _, out newVersion);
						goto case 34;
					case 34:
						UpdateDbStructureInternal(Properties.Resources.Version34, 35, out _, out newVersion);
						goto case 35;
					case 35:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version35, 36, out _, out newVersion);
						goto case 36;
					case 36:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version36, 37, out _, out newVersion);
						goto case 37;
					case 37:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version37, 38, out _, out newVersion);
						goto case 38;
					case 38:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version38, 39, out _, out newVersion);
						goto case 39;
					case 39:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version39, 40, out _, out newVersion);
						goto case 40;
					case 40:
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version40, 41, out _, out newVersion);
						goto case 41;
					case 41:
						// The last step ends the chain; adding a script means turning this break
						// into a goto to a new case.
						UpdateDbStructureInternal(Garvifen.Terminal.Modules.Properties.Resources.Version41, 42, out _, out newVersion);
						break;
				}
			}
		}

		/// <summary>
		/// A missing or non-numeric KioskID in the database is accepted as compatible; a numeric
		/// one must equal terminalId. The open cassette id carries its terminal in the upper 32
		/// bits. For example, terminal 7 with cassette (7 &lt;&lt; 32) | 15 = 30064771087 shifts
		/// back to 7 and passes. A cassette id of 0 skips this check.
		/// </summary>
		public bool CheckForCompatibility(int terminalId)
		{
			var success = false;
			lock (locker)
			{
				var terminalIdString = GetKioskProperty(KioskPropertyKeys.KioskID);
				if (!string.IsNullOrEmpty(terminalIdString) && int.TryParse(terminalIdString, out var terminalIdInDb))
				{
					if (terminalIdInDb == terminalId) success = true;
				}
				else
				{
					success = true;
				}
				if (success)
				{
					var cassetteid = LastOpenCassetteId;
					// checks if cassette opening received from another kiosk. Do not execute in that case
					if (cassetteid != 0 && (cassetteid >> 32) != terminalId) success = false;
				}
			}

			return success;
		}
		#endregion
		#region Обновление базы данных
		/// <summary>
		/// Строка подключения к БД
		/// </summary>
		public string ConnectionString
		{
			// Returns the live connection's string, which includes the current key, and opens the
			// connection if none is cached.
			get => Connection.ConnectionString;
		}
		/// <summary>
		/// Key derived from a certificate serial. CreateAndConnect and both ChangePassword
		/// overloads set it, and Recreate reuses it to encrypt the new template.
		/// </summary>
		private string cryptoDatabasePassword = string.Empty;
		/// <summary>
		/// Guards only the lazy creation in Connection. locker below serializes writes, key changes
		/// and upgrades.
		/// </summary>
		private readonly object connectionLocker = new object();
		/// <summary>
		/// Путь к базе данных
		/// </summary>
		private readonly string dirName = string.Empty;
		private readonly string pass = string.Empty;
		/// <summary>
		/// Полный путь к базе данных
		/// </summary>
		private readonly string fullName = string.Empty;
		/// <summary>
		/// Генератор случайных чисел
		/// </summary>
		private readonly Random randomGenerator = new Random();
		/// <summary>
		/// Лок потоков на запись БД
		/// </summary>
		private readonly object locker = new object();
		/// <summary>
		/// Получить версию БД
		/// </summary>
		public int DbVersion
		{
			// CONFIG stores the version as text, so it is parsed. It returns 0 when the dbVersion
			// row is missing and throws FormatException when the text is not a number. The getter
			// takes no lock; UpdateDbStructure calls it while holding locker.
			get
			{
				int version = 0;
				using (SQLiteCommand command = new SQLiteCommand("SELECT value FROM CONFIG WHERE key = 'dbVersion' LIMIT 1", Connection))
				using (SQLiteDataReader dataReader = command.ExecuteReader())
				{
					if (dataReader.HasRows)
					{
						dataReader.Read();
						version = Convert.ToInt32(dataReader.GetString(dataReader.GetOrdinal("value")));
					}
				}
				return version;
			}
		}
		/// <summary>
		/// База данных существует
		/// </summary>
		public bool DbExists()
		{
			// Same check as Exists: it only tests that the file is present, not that it opens.
			return File.Exists(fullName);
		}
		/// <summary>
		/// Выполнить вставку в БД напрямую
		/// </summary>
		private void UpdateDbStructureInternal(string insertion, int assignVersion, out int currentVersion, out int newVersion)
		{
			// The whole script runs as one command in one transaction, so its statements run in
			// order and either all commit or none do. Both out values come back as assignVersion.
			using (SQLiteTransaction trans = Connection.BeginTransaction())
			{
				using (SQLiteCommand command = new SQLiteCommand(insertion, Connection, trans))
				{
					command.ExecuteNonQuery();
				}
				trans.Commit();
			}
			currentVersion = assignVersion;
			newVersion = currentVersion;
		}
		#endregion
	}
}
