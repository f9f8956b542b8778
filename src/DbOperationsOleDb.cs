/*
 * Opens OLE DB connections for the DbOperations base class and adds Jet database helpers: building
 * connection strings, compacting a database file on disk, and listing tables with their columns.
 * The string builders all funnel into the OleDbConnParam overload, except the obsolete one, and
 * report problems through Messages, returning an empty string instead of throwing. GetDbStructure
 * reads the schema through the connection field, so it needs a successful Connect first.
 */
using System.Data.OleDb;
using JRO;

namespace CyvaRia
{
	public class OleDbConnParam
	{
		public enum DbServerTypes { ACCESS };

		public string database = "";
		public string user = "";
		public string password = "";
		public DbServerTypes serverType = DbServerTypes.ACCESS;
	}

	public class DbOperationsOleDb : DbOperations
	{
		public DbOperationsOleDb()
			: base()
		{ }

		public DbOperationsOleDb(string connectionString)
			: base(connectionString)
		{ }

		#region DbOperations Members

		protected override void _connect()
		{
			connection = new OleDbConnection();
			connection.ConnectionString = connectionString;
			connection.Open();
			command = new OleDbCommand();
			command.Connection = connection;
		}

		protected override void _disconnect()
		{
			// Runs inside base Disconnect, before the connection is closed, and releases the
			// provider's pooled OLE DB objects.
			OleDbConnection.ReleaseObjectPool();
		}


		#endregion



		public static string BuildConnectionString(OleDbConnParam connParam)
		{
			if (connParam.database.Length == 0)
			{
				Messages.GetInstance().Error("Database not defined");
				return "";
			}
			string connectionString = "";
			switch (connParam.serverType)
			{
				case OleDbConnParam.DbServerTypes.ACCESS:
					// A missing .mdb extension is added by a case-insensitive check: "data" gives
					// Data Source=data.mdb, while "Data.MDB" is kept as is. User and password are
					// always written, even when empty.
					connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}{1};User ID={2};Jet OLEDB:Database Password=\"{3}\";Mode=ReadWrite;"
						, connParam.database
						, connParam.database.ToLower().EndsWith(".mdb") ? "" : ".mdb"
						, connParam.user, connParam.password);
					break;
				default:
					Messages.GetInstance().Error("Invalid server type");
					break;
			}
			return connectionString;
		}

		public static string BuildConnectionString(string database)
		{
			return BuildConnectionString(database, "");
		}
		public static string BuildConnectionString(string database, string password)
		{
			OleDbConnParam connParam = new OleDbConnParam();
			connParam.database = database;
			connParam.password = password;
			return BuildConnectionString(connParam);
		}
		[System.Obsolete]
		public static string BuildConnectionString(OleDbConnParam.DbServerTypes serverType, string database, string user, string password)
		{
			string connectionString = "";
			if (database.Length == 0)
			{
				Messages.GetInstance().Error("Database not defined");
				return connectionString;
			}
			switch (serverType)
			{
				case OleDbConnParam.DbServerTypes.ACCESS:
					connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database;
					// The string so far ends with the database path, so this tests the path's
					// extension.
					if (!connectionString.ToLower().EndsWith(".mdb"))
					{
						connectionString += ".mdb";
					}
					// Unlike the OleDbConnParam overload, an empty user or password leaves its key
					// out here.
					if (user.Length > 0)
					{
						connectionString += ";User ID=" + user;
					}
					if (password.Length > 0)
					{
						connectionString += ";Jet OLEDB:Database Password=\"" + password + "\"";
					}
					connectionString += ";Mode=ReadWrite;";
					break;
				default:
					Messages.GetInstance().Error("Invalid server type");
					break;
			}
			return connectionString;
		}

		public static bool CompactMDB(string path)
		{
			return CompactMDB(path, "");
		}
		public static bool CompactMDB(string path, string password)
		{
			try
			{
				string connectString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path;
				// The compacted copy is written beside the original, with a _compacted suffix and
				// the same password.
				string compactedConnectString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + "_compacted";
				if (password != "")
				{
					connectString += ";Jet OLEDB:Database Password=\"" + password + "\"";
					compactedConnectString += ";Jet OLEDB:Database Password=\"" + password + "\"";
				}
				//Compact DB
				JetEngine jet = new JetEngineClass();
				jet.CompactDatabase(connectString, compactedConnectString);
				//Replace the original database.
				if (System.IO.File.Exists(path + "_big"))
				{
					System.IO.File.Delete(path + "_big");
				}
				System.IO.File.Move(path, path + "_big");
				System.IO.File.Move(path + "_compacted", path);
			}
			catch (System.Exception xcp)
			{
				Messages.GetInstance().Error(xcp);
				return false;
			}
			return true;
		}

		public string GetDbStructure()
		{
			// Restricting the fourth schema column to TABLE lists user tables only, leaving out
			// views and system tables.
			System.Data.DataTable tables = ((System.Data.OleDb.OleDbConnection)connection).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (System.Data.DataRow row in tables.Rows)
			{
				string tableName = row["TABLE_NAME"].ToString();
				sb.AppendFormat("\n{0}\n", tableName);
				// Output: each table name on its own line after a newline, then its columns
				// indented by a tab, e.g. "\nOrders\n\tId\n\tDate\n".
				System.Data.DataTable fields = ((System.Data.OleDb.OleDbConnection)connection).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
				foreach (System.Data.DataRow field in fields.Rows)
				{
					sb.AppendFormat("\t{0}\n", field["COLUMN_NAME"]);
				}
			}
			return sb.ToString();
		}
	}
}
