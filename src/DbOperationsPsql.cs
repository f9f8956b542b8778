/*
 * Opens Npgsql connections for the DbOperations base class and builds PostgreSQL connection
 * strings, either from a PsqlConnParam with default values or from loose arguments that read the
 * static Port.
 */
using System.Text;
using Npgsql;

namespace CyvaRia
{
	public class PsqlConnParam
	{
		public enum SSLMode { Prefer, Require, Allow, Disable };
		public bool syncNotification = false;
		/// <summary>
		/// Indexed by the SSLMode value cast to int, so its order must match the enum's members.
		/// </summary>
		public readonly string[] sslModeStrings = new string[] { "Prefer", "Require", "Allow", "Disable" };

		public string server = "localhost";
		/// <summary>
		/// Copies Port when the param object is created; changing Port later does not change
		/// existing objects.
		/// </summary>
		public int port = DbOperationsPsql.Port;
		public string database = "postgres";
		public string user = "postgres";
		public string password = "";
		public string encoding = "UTF8";
		public SSLMode sslMode = SSLMode.Disable;
	}

	public class DbOperationsPsql : DbOperations
	{
    /// <summary>
    /// A mutable static read by the loose-argument builders at each call, so changing it affects
    /// every string built afterwards.
    /// </summary>
    public static int Port = 5432;

    public DbOperationsPsql()
      : base()
    { }

    public DbOperationsPsql(string connectionString)
      : base(connectionString)
    { }

    protected override void _connect()
    {
      connection = new NpgsqlConnection();
      connection.ConnectionString = connectionString;
      connection.Open();
      command = new NpgsqlCommand();
      command.Connection = connection;
    }

    protected override void _disconnect()
    {
    }



    public static string BuildConnectionString(PsqlConnParam param)
    {
      StringBuilder sb = new StringBuilder();
      // With all defaults this gives Server=localhost;Port=5432;User
      // Id=postgres;Password=;Database=postgres;Encoding=UTF8;Sslmode=Disable.
      sb.AppendFormat("Server={0};Port={1};User Id={2};Password={3};Database={4};Encoding={5};Sslmode={6}",
        param.server,
        param.port,
        param.user,
        param.password,
        param.database,
        param.encoding,
        param.sslModeStrings[(int)param.sslMode]);
      return sb.ToString();
    }

    public static string BuildConnectionString(string dbServer, string database, string user, string password)
    {
      StringBuilder sb = new StringBuilder();
      // This form ends with ';' and sends no Encoding or Sslmode key, leaving both to the
      // provider's defaults.
      sb.AppendFormat("Server={0};Port={1};User Id={2};Password={3};Database={4};"
              , dbServer
              , Port
              , user, password, database);
      return sb.ToString();
    }

    public static string BuildConnectionString(string dbServer, string database, string user, string password, string encoding)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("Server={0};Port={1};User Id={2};Password={3};Database={4};Encoding={5}"
              , dbServer
              , Port
              , user, password, database, encoding);
      return sb.ToString();
    }
	}
}
