using System.Data.Odbc;

namespace CyvaRia
{
    /// <summary>
    /// Derived from DbOperations. Implements database operations for ODBC data sources.
    /// </summary>
    public class DbOperationsODBC : DbOperations
    {
        /// <summary>
        /// Constructor. Must define the connectionString property before using this class.
        /// </summary>
        public DbOperationsODBC() : base() {}

        /// <summary>
        /// Constructor. Defines the connectionString property before using this class.
        /// </summary>
        /// <param name="connectionString">The connection string of the data source.</param>
        public DbOperationsODBC(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Open a connection to the database.
        /// </summary>
        protected override void _connect()
        {
            // Connect to data source
            connection = new OdbcConnection();
            // connectionString must already be set. Open throws if it is empty or invalid.
            connection.ConnectionString = connectionString;
            connection.Open();
            // The command is bound to the connection just opened, so it is only usable after a
            // successful connect.
            command = new OdbcCommand();
            command.Connection = connection;
        }

        /// <summary>
        /// Releases the ODBC connection pool.
        /// </summary>
        protected override void _disconnect()
        {
            // ReleaseObjectPool acts on the ODBC pool for the whole process, not only on this
            // instance's connection.
            OdbcConnection.ReleaseObjectPool();
        }

        /// <summary>
        /// Builds a connection string for the ODBC database
        /// </summary>
        public static string BuildConnectionString (string dsnName)
        {
            // For example, "Sales" gives "dsn=Sales;".
            return "dsn=" + dsnName + ";";
        }
    }
}
