/*
 * Stand-in for the System.Data.SQLite ADO.NET provider (see SQLiteConnection.cs): commands and
 * their parameters. A command's text may hold several statements; they run in order. Values are
 * bound as the provider binds them: booleans and integers as integers, Double, Single and Currency
 * as reals, Decimal as invariant text, dates as ISO-8601 text, byte arrays as blobs, the rest as
 * text.
 */
using System.Collections.Generic;
using System.Globalization;
using SQLitePCL;

namespace System.Data.SQLite
{
	/// <summary>SQL text with its parameters, run on a connection.</summary>
	public sealed class SQLiteCommand : IDisposable
	{
		public SQLiteCommand(SQLiteConnection connection) : this(null, connection)
		{
		}

		public SQLiteCommand(string commandText, SQLiteConnection connection = null, SQLiteTransaction transaction = null)
		{
			CommandText = commandText;
			Connection = connection;
			Transaction = transaction;
		}

		public string CommandText { get; set; }
		public SQLiteConnection Connection { get; set; }
		public SQLiteTransaction Transaction { get; set; }
		public SQLiteParameterCollection Parameters { get; } = new SQLiteParameterCollection();

		/// <summary>Runs every statement; returns the rows inserted, updated or deleted.</summary>
		public int ExecuteNonQuery()
		{
			var db = CheckConnection();
			var before = raw.sqlite3_total_changes(db);
			using (var reader = ExecuteReader())
				while (reader.NextResult())
				{
				}
			return raw.sqlite3_total_changes(db) - before;
		}

		/// <summary>The first column of the first row, or null when there is no row.</summary>
		public object ExecuteScalar()
		{
			using (var reader = ExecuteReader())
				return reader.Read() ? reader.GetValue(0) : null;
		}

		/// <summary>Runs statements up to the first that returns columns and reads its rows.</summary>
		public SQLiteDataReader ExecuteReader()
		{
			CheckConnection();
			var reader = new SQLiteDataReader(this);
			reader.NextResult();
			return reader;
		}

		private sqlite3 CheckConnection()
		{
			if (Connection == null || Connection.Handle == null) throw new InvalidOperationException("No connection associated with this command");
			return Connection.Handle;
		}

		/// <summary>Binds every parameter the statement names; a missing one is an error.</summary>
		internal void Bind(sqlite3_stmt statement)
		{
			for (var i = 1; i <= raw.sqlite3_bind_parameter_count(statement); i++)
			{
				var name = raw.sqlite3_bind_parameter_name(statement, i).utf8_to_string();
				var parameter = name == null ? null : Parameters.Find(name);
				if (parameter == null) throw new SQLiteException("Insufficient parameters supplied to the command");
				Connection.Check(Bind(statement, i, parameter.DbType, parameter.Value));
			}
		}

		private static int Bind(sqlite3_stmt statement, int index, DbType type, object value)
		{
			if (value == null || value is DBNull) return raw.sqlite3_bind_null(statement, index);
			switch (type)
			{
				case DbType.Boolean:
					return raw.sqlite3_bind_int(statement, index, Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0);
				case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.Int32: case DbType.Int64:
				case DbType.UInt16: case DbType.UInt32: case DbType.UInt64:
					return raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value, CultureInfo.InvariantCulture));
				case DbType.Single: case DbType.Double: case DbType.Currency:
					return raw.sqlite3_bind_double(statement, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
				case DbType.Decimal: case DbType.VarNumeric:
					return raw.sqlite3_bind_text(statement, index, Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
				case DbType.Date: case DbType.Time: case DbType.DateTime: case DbType.DateTime2:
					return raw.sqlite3_bind_text(statement, index, SQLiteDataReader.ToText(Convert.ToDateTime(value, CultureInfo.InvariantCulture)));
			}
			var bytes = value as byte[];
			if (bytes != null) return raw.sqlite3_bind_blob(statement, index, bytes);
			if (value is DateTime) return Bind(statement, index, DbType.DateTime, value);
			return raw.sqlite3_bind_text(statement, index, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public void Dispose()
		{
		}
	}

	/// <summary>A named value bound into a command's SQL.</summary>
	public sealed class SQLiteParameter
	{
		public SQLiteParameter(string parameterName, DbType dbType)
		{
			ParameterName = parameterName;
			DbType = dbType;
		}

		public string ParameterName { get; set; }
		public DbType DbType { get; set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// A command's parameters, found by name with or without the @, : or $ prefix; of two with
	/// one name the later is bound, as the provider binds them in order.
	/// </summary>
	public sealed class SQLiteParameterCollection
	{
		private readonly List<SQLiteParameter> items = new List<SQLiteParameter>();

		public SQLiteParameter Add(string parameterName, DbType dbType)
		{
			var parameter = new SQLiteParameter(parameterName, dbType);
			items.Add(parameter);
			return parameter;
		}

		/// <summary>The size is not needed to bind a value.</summary>
		public SQLiteParameter Add(string parameterName, DbType dbType, int size)
		{
			return Add(parameterName, dbType);
		}

		/// <summary>The type follows the value's type, as the provider infers it.</summary>
		public SQLiteParameter AddWithValue(string parameterName, object value)
		{
			var type = DbType.String;
			if (value is bool) type = DbType.Boolean;
			else if (value is DateTime) type = DbType.DateTime;
			else if (value is decimal) type = DbType.Decimal;
			else if (value is double || value is float) type = DbType.Double;
			else if (value is byte[]) type = DbType.Binary;
			else if (value != null && (value.GetType().IsPrimitive || value.GetType().IsEnum)) type = DbType.Int64;
			var parameter = Add(parameterName, type);
			parameter.Value = value;
			return parameter;
		}

		public SQLiteParameter this[string parameterName]
		{
			get
			{
				var parameter = Find(parameterName);
				if (parameter == null) throw new IndexOutOfRangeException("No parameter " + parameterName);
				return parameter;
			}
		}

		internal SQLiteParameter Find(string name)
		{
			name = name.TrimStart('@', ':', '$');
			return items.FindLast(p => string.Equals(p.ParameterName.TrimStart('@', ':', '$'), name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
