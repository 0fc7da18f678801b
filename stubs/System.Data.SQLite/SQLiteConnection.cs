/*
 * Stand-in for the System.Data.SQLite ADO.NET provider: only the members the kiosk calls, over the
 * SQLite3 Multiple Ciphers engine (SQLite3MC.PCLRaw). The provider's Password keyword and
 * ChangePassword need a paid add-on in the published packages; this engine keys (sqlite3_key)
 * and re-keys (sqlite3_rekey) a file itself. Connection string keywords read: Data Source,
 * FailIfMissing, Password; others are ignored.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using SQLitePCL;

namespace System.Data.SQLite
{
	/// <summary>An open database file: one sqlite3 handle.</summary>
	public sealed class SQLiteConnection : IDisposable
	{
		static SQLiteConnection()
		{
			Batteries_V2.Init();
		}

		internal sqlite3 Handle;

		public SQLiteConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; set; }

		public ConnectionState State
		{
			get { return Handle == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		/// <summary>
		/// Opens the file named by Data Source, creating it unless FailIfMissing is true, and gives
		/// the engine the key when Password is not empty. A wrong key only shows at the first read.
		/// </summary>
		public void Open()
		{
			if (Handle != null) throw new InvalidOperationException("Connection already open");
			var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in (ConnectionString ?? "").Split(';'))
			{
				var at = pair.IndexOf('=');
				if (at > 0) keys[pair.Substring(0, at).Trim()] = pair.Substring(at + 1).Trim();
			}
			string source, failIfMissing, password;
			if (!keys.TryGetValue("Data Source", out source) && !keys.TryGetValue("DataSource", out source))
				throw new ArgumentException("Data Source cannot be empty");
			var flags = raw.SQLITE_OPEN_READWRITE | raw.SQLITE_OPEN_FULLMUTEX;
			if (!keys.TryGetValue("FailIfMissing", out failIfMissing) || !bool.Parse(failIfMissing)) flags |= raw.SQLITE_OPEN_CREATE;
			sqlite3 db;
			var rc = raw.sqlite3_open_v2(source, out db, flags, null);
			if (rc != raw.SQLITE_OK)
			{
				var error = new SQLiteException(rc, db.IsInvalid ? "unable to open database file" : raw.sqlite3_errmsg(db).utf8_to_string());
				db.Dispose();
				throw error;
			}
			if (keys.TryGetValue("Password", out password) && password.Length > 0)
				raw.sqlite3_key(db, Encoding.UTF8.GetBytes(password));
			raw.sqlite3_busy_timeout(db, 30000);
			Handle = db;
		}

		/// <summary>
		/// Re-encrypts the open file with a new key; an empty key stores it unencrypted. Fails with
		/// SQLiteException when the file does not open with the current key.
		/// </summary>
		public void ChangePassword(string newPassword)
		{
			if (Handle == null) throw new InvalidOperationException("Database connection not valid for changing a password.");
			Check(raw.sqlite3_rekey(Handle, Encoding.UTF8.GetBytes(newPassword ?? "")));
		}

		/// <summary>Starts an immediate transaction, as the provider's default isolation does.</summary>
		public SQLiteTransaction BeginTransaction()
		{
			Execute("BEGIN IMMEDIATE");
			return new SQLiteTransaction(this);
		}

		internal void Execute(string sql)
		{
			if (Handle == null) throw new InvalidOperationException("Database connection not valid");
			Check(raw.sqlite3_exec(Handle, sql));
		}

		internal void Check(int rc)
		{
			if (rc != raw.SQLITE_OK && rc != raw.SQLITE_ROW && rc != raw.SQLITE_DONE)
				throw new SQLiteException(rc, raw.sqlite3_errmsg(Handle).utf8_to_string());
		}

		public void Close()
		{
			if (Handle == null) return;
			raw.sqlite3_close_v2(Handle);
			Handle.Dispose();
			Handle = null;
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>A transaction on its connection, rolled back on Dispose unless committed.</summary>
	public sealed class SQLiteTransaction : IDisposable
	{
		internal SQLiteTransaction(SQLiteConnection connection)
		{
			Connection = connection;
		}

		public SQLiteConnection Connection { get; private set; }

		public void Commit()
		{
			End("COMMIT");
		}

		public void Rollback()
		{
			End("ROLLBACK");
		}

		private void End(string sql)
		{
			if (Connection == null) throw new InvalidOperationException("No transaction is active on this connection");
			var connection = Connection;
			Connection = null;
			connection.Execute(sql);
		}

		public void Dispose()
		{
			if (Connection != null && Connection.Handle != null && raw.sqlite3_get_autocommit(Connection.Handle) == 0) Rollback();
			Connection = null;
		}
	}

	/// <summary>An error the engine reported, with its result code.</summary>
	public sealed class SQLiteException : DbException
	{
		public SQLiteException(string message) : base(message)
		{
		}

		internal SQLiteException(int resultCode, string message) : base(message, resultCode)
		{
		}
	}
}
