/*
 * Runs Servers.RoundTrip on the MySQL, PostgreSQL and ODBC providers, and checks that a wrong
 * PostgreSQL password goes to standard error as a PostgresException while the instance reports
 * itself unconnected.
 */
using CyvaRia;
using Xunit;

namespace BackEnd.Tests
{
	public class ProviderTests
	{
		[Fact]
		public void MysqlRoundTrip()
		{
			Servers.RoundTrip(new DbOperationsMysql(Servers.Mysql));
		}

		[Fact]
		public void PsqlConnParamRoundTrip()
		{
			Servers.RoundTrip(new DbOperationsPsql(DbOperationsPsql.BuildConnectionString(Servers.Psql)));
		}

		[Fact]
		public void OdbcRoundTrip()
		{
			Servers.RoundTrip(new DbOperationsODBC(Servers.Odbc));
		}

		[Fact]
		public void PsqlWrongPasswordIsReportedNotThrown()
		{
			// Servers.Psql builds new parameters on each read, so this change stays local.
			PsqlConnParam param = Servers.Psql;
			param.password = "wrong";
			DbOperationsPsql db = null;
			string[] output = Servers.Capture(() => db = new DbOperationsPsql(DbOperationsPsql.BuildConnectionString(param)));

			Assert.False(db.IsConnected);
			Assert.Contains("PostgresException", output[0]);
		}
	}
}
