/*
 * Stand-in for the System.Data.SQLite ADO.NET provider (see SQLiteConnection.cs): the forward-only
 * reader. As in the provider, a column's .NET type follows its declared type (BOOLEAN gives bool,
 * DATETIME DateTime, DECIMAL/NUMERIC decimal, INTEGER long, INT int, TEXT string, ...); a column
 * without one (an expression) gives the stored value's type: long, double, string or byte[].
 */
using System.Globalization;
using SQLitePCL;

namespace System.Data.SQLite
{
	/// <summary>The rows of a command's statements, read one after another.</summary>
	public sealed class SQLiteDataReader : IDisposable
	{
		private readonly SQLiteCommand command;
		private string remaining;
		private sqlite3_stmt statement;
		private bool firstRowPending;
		private bool done;

		internal SQLiteDataReader(SQLiteCommand command)
		{
			this.command = command;
			remaining = command.CommandText ?? "";
		}

		public bool HasRows { get; private set; }

		public int FieldCount
		{
			get { return statement == null ? 0 : raw.sqlite3_column_count(statement); }
		}

		/// <summary>
		/// Finishes the current statement, runs the next statements that return no columns and
		/// stops at the next one that does, with its first row fetched.
		/// </summary>
		public bool NextResult()
		{
			Finish();
			while (remaining.Trim().Length > 0)
			{
				string tail;
				sqlite3_stmt next;
				command.Connection.Check(raw.sqlite3_prepare_v2(command.Connection.Handle, remaining, out next, out tail));
				remaining = tail ?? "";
				if (next == null || next.IsInvalid) continue;
				statement = next;
				command.Bind(statement);
				var rc = Step();
				if (raw.sqlite3_column_count(statement) == 0)
				{
					while (rc == raw.SQLITE_ROW) rc = Step();
					Finish();
					continue;
				}
				HasRows = firstRowPending = rc == raw.SQLITE_ROW;
				done = !HasRows;
				return true;
			}
			return false;
		}

		public bool Read()
		{
			if (firstRowPending)
			{
				firstRowPending = false;
				return true;
			}
			if (done || statement == null) return false;
			done = Step() != raw.SQLITE_ROW;
			return !done;
		}

		private int Step()
		{
			var rc = raw.sqlite3_step(statement);
			command.Connection.Check(rc);
			return rc;
		}

		private void Finish()
		{
			if (statement != null) raw.sqlite3_finalize(statement);
			statement = null;
			HasRows = firstRowPending = done = false;
		}

		public string GetName(int i)
		{
			return raw.sqlite3_column_name(statement, i).utf8_to_string();
		}

		public int GetOrdinal(string name)
		{
			for (var i = 0; i < FieldCount; i++)
				if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
			throw new IndexOutOfRangeException("No column " + name);
		}

		public object this[int i]
		{
			get { return GetValue(i); }
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public bool IsDBNull(int i)
		{
			return raw.sqlite3_column_type(statement, i) == raw.SQLITE_NULL;
		}

		/// <summary>The value as the column's declared type gives it; DBNull for NULL.</summary>
		public object GetValue(int i)
		{
			if (IsDBNull(i)) return DBNull.Value;
			var declared = raw.sqlite3_column_decltype(statement, i).utf8_to_string();
			var type = declared == null ? "" : declared.Split('(')[0].Trim().ToUpperInvariant();
			switch (type)
			{
				case "BOOLEAN": case "BOOL": case "BIT": return GetBoolean(i);
				case "DATETIME": case "DATE": case "TIME": case "TIMESTAMP": return GetDateTime(i);
				case "DECIMAL": case "NUMERIC": case "MONEY": case "CURRENCY": return GetDecimal(i);
				case "INTEGER": case "BIGINT": case "INT64": return GetInt64(i);
				case "INT": case "INT32": return GetInt32(i);
				case "REAL": case "FLOAT": case "DOUBLE": return GetDouble(i);
				case "TEXT": case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "CLOB": return GetString(i);
			}
			switch (raw.sqlite3_column_type(statement, i))
			{
				case raw.SQLITE_INTEGER: return GetInt64(i);
				case raw.SQLITE_FLOAT: return GetDouble(i);
				case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(statement, i).ToArray();
				default: return GetString(i);
			}
		}

		public string GetString(int i)
		{
			return Text(i);
		}

		public int GetInt32(int i)
		{
			return checked((int)GetInt64(i));
		}

		public long GetInt64(int i)
		{
			NotNull(i);
			return raw.sqlite3_column_int64(statement, i);
		}

		public double GetDouble(int i)
		{
			NotNull(i);
			return raw.sqlite3_column_double(statement, i);
		}

		public decimal GetDecimal(int i)
		{
			return decimal.Parse(Text(i), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>Copies up to length bytes of a blob from fieldOffset on; 0 past its end.</summary>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			var blob = raw.sqlite3_column_blob(statement, i);
			if (fieldOffset >= blob.Length) return 0;
			var count = (int)Math.Min(length, blob.Length - fieldOffset);
			blob.Slice((int)fieldOffset, count).CopyTo(new Span<byte>(buffer, bufferOffset, count));
			return count;
		}

		public bool GetBoolean(int i)
		{
			var text = Text(i);
			return raw.sqlite3_column_type(statement, i) == raw.SQLITE_TEXT
				? text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)
				: raw.sqlite3_column_double(statement, i) != 0;
		}

		/// <summary>Reads ISO-8601 text, the form the provider writes dates in.</summary>
		public DateTime GetDateTime(int i)
		{
			return DateTime.Parse(Text(i), CultureInfo.InvariantCulture);
		}

		internal static string ToText(DateTime value)
		{
			return value.ToString(value.Kind == DateTimeKind.Utc ? "yyyy-MM-dd HH:mm:ss.FFFFFFFK" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
		}

		private string Text(int i)
		{
			NotNull(i);
			return raw.sqlite3_column_text(statement, i).utf8_to_string();
		}

		private void NotNull(int i)
		{
			if (IsDBNull(i)) throw new InvalidCastException("The column value is NULL");
		}

		public void Close()
		{
			Finish();
			remaining = "";
		}

		public void Dispose()
		{
			Close();
		}
	}
}
