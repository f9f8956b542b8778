// Replacement for System.Data.SqlServerCe (SQL Server Compact, a Windows-only native engine that
// cannot be had here). It hands the work on to SQLite through Microsoft.Data.Sqlite. SQLite here
// does not encrypt, so a Password in the connection string is not applied.
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public enum RepairOption { RecoverCorruptedRows }

	/// <summary>
	/// Takes an SQL CE connection string and opens its Data Source, which must exist.
	/// </summary>
	public class SqlCeConnection : SqliteConnection
	{
		public override string ConnectionString
		{
			get { return base.ConnectionString; }
			// The base constructor sets an empty string, which is passed on as it is.
			set { base.ConnectionString = string.IsNullOrEmpty(value) ? value : ToSqlite(value, SqliteOpenMode.ReadWrite); }
		}

		internal static string ToSqlite(string connectionString, SqliteOpenMode mode)
		{
			DbConnectionStringBuilder sqlCe = new DbConnectionStringBuilder();
			sqlCe.ConnectionString = connectionString;
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = (string)sqlCe["Data Source"];
			sqlite.Mode = mode;
			return sqlite.ToString();
		}
	}

	public class SqlCeEngine : IDisposable
	{
		private readonly string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Creates the database file; fails where it exists.
		/// </summary>
		public void CreateDatabase()
		{
			using (SqliteConnection connection = new SqliteConnection(SqlCeConnection.ToSqlite(connectionString, SqliteOpenMode.ReadWriteCreate)))
			{
				if (File.Exists(connection.DataSource))
					throw new IOException("The database file already exists: " + connection.DataSource);
				connection.Open();
			}
		}

		/// <summary>
		/// True when SQLite's integrity check finds nothing wrong.
		/// </summary>
		public bool Verify()
		{
			using (SqlCeConnection connection = Open())
			{
				return "ok".Equals(Run(connection, "PRAGMA integrity_check"));
			}
		}

		/// <summary>
		/// Compacts the database in place; a destination file is not supported.
		/// </summary>
		public void Compact(string destination)
		{
			if (destination != null)
				throw new NotSupportedException("Only compacting in place is supported");
			using (SqlCeConnection connection = Open())
			{
				Run(connection, "VACUUM");
			}
		}

		/// <summary>
		/// Repairs the database in place by rebuilding its indexes and its file.
		/// </summary>
		public void Repair(string destination, RepairOption option)
		{
			if (destination != null)
				throw new NotSupportedException("Only repairing in place is supported");
			using (SqlCeConnection connection = Open())
			{
				Run(connection, "REINDEX");
				Run(connection, "VACUUM");
			}
		}

		public void Dispose()
		{
		}

		private SqlCeConnection Open()
		{
			SqlCeConnection connection = new SqlCeConnection();
			connection.ConnectionString = connectionString;
			connection.Open();
			return connection;
		}

		private static object Run(SqliteConnection connection, string sql)
		{
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				return command.ExecuteScalar();
			}
		}
	}
}
