using System;
using System.Data.SqlServerCe;
using System.IO;

namespace CyvaRia
{
    /// <summary>
    /// Derived from DbOperations. Implements database operations for SQL Server Compact Edition.
    /// </summary>
    public class DbOperationsSqlSCe : DbOperations
    {
        /// <summary>
        /// Constructor. Must define the connectionString property before using this class.
        /// </summary>
        public DbOperationsSqlSCe() : base() { }

        /// <summary>
        /// Constructor. Defines the connectionString property before using this class.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        public DbOperationsSqlSCe(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Open a connection to the database.
        /// </summary>
        protected override void _connect()
        {
            connection = new SqlCeConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            command = connection.CreateCommand();
        }

        /// <summary>
        /// Called when the connection is closed. Nothing to release here.
        /// </summary>
        protected override void _disconnect()
        {
        }

        #region Class methods
        /// <summary>
        /// Builds a connection string for SQL server compact edition with no password.
        /// </summary>
        public static string BuildConnectionString(string database)
        {
            // An empty name reports an error and returns "" instead of throwing. A null name
            // throws.
            if (database.Length == 0)
            {
                Messages.GetInstance().Error("Database not defined");
                return "";
            }

            // Appends ".sdf" unless the name already ends with it, ignoring case. "data" gives
            // 'data.sdf', while "Data.SDF" stays unchanged.
            return string.Format("Data Source = '{0}{1}'; Max Database Size = 1024; Flush Interval = 1", database, 
                database.ToLower().EndsWith(".sdf") ? "" : ".sdf");
        }

        /// <summary>
        /// Builds a connection string for SQL server compact edition with password protection
        /// </summary>
        public static string BuildConnectionString(string database, string password)
        {
            if (database.Length == 0)
            {
                Messages.GetInstance().Error("Database not defined");
                return "";
            }

            // Same ".sdf" rule as the version without a password. The password goes between single
            // quotes.
            return string.Format("Data Source='{0}{1}'; Password='{2}'; Max Database Size=1024; Flush Interval=1", 
                database, database.ToLower().EndsWith(".sdf") ? "" : ".sdf", password);
        }

        /// <summary>
        /// Creates the database file described by connStr. Any failure is reported through Messages
        /// and returns false instead of throwing.
        /// </summary>
        public static bool CreateDB(string connStr)
        {
            try
            {
                using (SqlCeEngine se = new SqlCeEngine(connStr))
                {
                    se.CreateDatabase();
                }
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }

            return true;
        }

        public static bool VerifyDB(string connStr)
        {
            try
            {
                using (SqlCeEngine se = new SqlCeEngine(connStr))
                {
                    // A verification failure returns false, and so does an exception, which is
                    // also reported.
                    return se.Verify();
                }
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }
        }

        /// <summary>
        /// Compacts in place after making a copy named database + "_big". A null password builds a
        /// connection string without one.
        /// </summary>
        public static bool CompactDB(string database, string password)
        {
            if (database.Length == 0)
            {
                Messages.GetInstance().Error("Database not defined");
                return false;
            }

            try
            {
                // File.Copy without overwrite throws when the target exists, so any earlier copy
                // is deleted first.
                if (File.Exists(database + "_big"))
                    File.Delete(database + "_big");
                // The copy uses the name exactly as given, with no ".sdf" added, so database must
                // be the actual file path.
                File.Copy(database, database + "_big");
                string s;
                if(password == null)
                    s = BuildConnectionString(database);
                else
                    s = BuildConnectionString(database, password);
                using (SqlCeEngine se = new SqlCeEngine(s))
                {
                    // A null destination connection string compacts the database in place.
                    se.Compact(null);
                }
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }

            return true;
        }

        public static bool RepairDB(string connStr)
        {
            try
            {
                using (SqlCeEngine se = new SqlCeEngine(connStr))
                {
                    // Repairs in place, recovering the corrupted rows that can be read.
                    se.Repair(null, RepairOption.RecoverCorruptedRows);
                }
            }
            catch (Exception e)
            {
                Messages.GetInstance().Error(e);
                return false;
            }

            return true;
        }
        #endregion
    }
}
