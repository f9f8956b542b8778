/*
 * Supplies the MySQL connection and command that the DbOperations base class runs its queries
 * through, and formats a MySQL connection string.
 */
using System.Text;
using MySql.Data.MySqlClient;

namespace CyvaRia
{
	public class DbOperationsMysql : DbOperations
	{
		public DbOperationsMysql()
			: base()
		{ }

		public DbOperationsMysql(string connectionString)
			: base(connectionString)
		{ }

		#region DbOperations Members

		/// <summary>
		/// Called from base Connect; the command built here is the single one every base query
		/// method reuses.
		/// </summary>
		protected override void _connect()
    {
      connection = new MySqlConnection();
      connection.ConnectionString = connectionString;
			connection.Open();
			command = new MySqlCommand();
			command.Connection = connection;
		}

		protected override void _disconnect()
		{
		}
		#endregion

		public static string BuildConnectionString(string server, string user, string password,
			string database)
		{
			StringBuilder sb = new StringBuilder();
			// A null or empty password drops the Password key entirely.
			if (password != null && password.Length > 0)
			{
				sb.AppendFormat("Database={0};Data Source={1};User Id={2};Password={3}"
					, database
					, server
					, user, password);
			}
			else
			{
				sb.AppendFormat("Database={0};Data Source={1};User Id={2}"
					, database
					, server
					, user);
			}
			return sb.ToString();
		}
	}
}
