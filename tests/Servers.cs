using System;
using System.Diagnostics;
using System.IO;
using CyvaRia;
using Xunit;

// Messages and the test servers are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
	/// <summary>
	/// The test servers, from environment variables whose defaults match setup.sh, and what the
	/// provider tests share.
	/// </summary>
	static class Servers
	{
		static string Env(string name, string fallback)
		{
			return Environment.GetEnvironmentVariable(name) ?? fallback;
		}

		public static string Mysql
		{
			get
			{
				return DbOperationsMysql.BuildConnectionString(Env("BACKEND_MYSQL_SERVER", "localhost"),
					Env("BACKEND_MYSQL_USER", "backend"), Env("BACKEND_MYSQL_PASSWORD", "backend"),
					Env("BACKEND_MYSQL_DATABASE", "backend_test"));
			}
		}

		public static PsqlConnParam Psql
		{
			get
			{
				PsqlConnParam param = new PsqlConnParam();
				param.server = Env("BACKEND_PSQL_SERVER", "localhost");
				param.user = Env("BACKEND_PSQL_USER", "postgres");
				param.password = Env("BACKEND_PSQL_PASSWORD", "postgres");
				param.database = Env("BACKEND_PSQL_DATABASE", "backend_test");
				return param;
			}
		}

		public static string Odbc
		{
			get { return DbOperationsODBC.BuildConnectionString(Env("BACKEND_ODBC_DSN", "backend_test")); }
		}

		/// <summary>
		/// Drops and makes the table t (id INT, name VARCHAR(20)).
		/// </summary>
		public static void NewTable(DbOperations db)
		{
			db.Execute("DROP TABLE IF EXISTS t");
			db.Execute("CREATE TABLE t (id INT, name VARCHAR(20))");
		}

		public static int Count(DbOperations db)
		{
			return int.Parse(db.QueryElement("SELECT COUNT(*) FROM t"));
		}

		/// <summary>
		/// A table made, rows written with ExecuteList and read back with QueryColumn, QueryRow and
		/// QueryMatrix.
		/// </summary>
		public static void RoundTrip(DbOperations db)
		{
			Assert.True(db.IsConnected);
			NewTable(db);
			Assert.True(db.ExecuteList("INSERT INTO t VALUES (1, 'one'); INSERT INTO t VALUES (2, NULL)"));

			Assert.Equal(new[] { "1", "2" }, db.QueryColumn("SELECT id FROM t ORDER BY id"));
			Assert.Equal("one", db.QueryRow("SELECT id, name FROM t WHERE id = 1")["name"]);
			var matrix = db.QueryMatrix("SELECT id, name FROM t ORDER BY id");
			Assert.Equal(2, matrix.Count);
			Assert.Equal("2", matrix[1]["id"]);
			Assert.Equal("", matrix[1]["name"]);
			Assert.True(db.Disconnect());
		}

		/// <summary>
		/// Runs action and returns what Messages wrote to standard error and to Trace meanwhile.
		/// </summary>
		public static string[] Capture(Action action)
		{
			StringWriter error = new StringWriter();
			StringWriter debug = new StringWriter();
			TextWriter stderr = Console.Error;
			TextWriterTraceListener listener = new TextWriterTraceListener(debug);
			Console.SetError(error);
			Trace.Listeners.Add(listener);
			try
			{
				action();
			}
			finally
			{
				Console.SetError(stderr);
				Trace.Listeners.Remove(listener);
				listener.Flush();
			}
			return new[] { error.ToString(), debug.ToString() };
		}
	}
}
