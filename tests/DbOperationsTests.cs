/*
 * Checks DbOperations rules on a DbOperationsMysql connected to the MariaDB server from
 * Servers.Mysql. xUnit makes a new instance for each test, so the constructor gives every test a
 * freshly made table t, and Dispose disconnects after it.
 */
using System;
using System.Data;
using CyvaRia;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// The rules of DbOperations itself, on MariaDB.
	/// </summary>
	public class DbOperationsTests : IDisposable
	{
		readonly DbOperationsMysql db = new DbOperationsMysql(Servers.Mysql);

		public DbOperationsTests()
		{
			Servers.NewTable(db);
		}

		public void Dispose()
		{
			db.Disconnect();
		}

		[Fact]
		public void ExecuteListSkipsBlankStatementsAndRollsBackOnFailure()
		{
			// The trailing semicolon leaves a blank last statement, which must be skipped for the
			// list to succeed.
			Assert.True(db.ExecuteList("INSERT INTO t VALUES (1, 'a'); INSERT INTO t VALUES (2, 'b');"));
			Assert.Equal(2, Servers.Count(db));

			db.HideException = true;
			// The second statement names a missing table; the count staying at 2 shows that the
			// list's first insert was rolled back.
			Assert.False(db.ExecuteList("INSERT INTO t VALUES (3, 'c'); INSERT INTO nosuch VALUES (4)"));
			Assert.Equal(2, Servers.Count(db));
		}

		[Fact]
		public void FinishedTransactionsLeaveTheInstanceUsable()
		{
			Assert.True(db.ExecuteList("INSERT INTO t VALUES (1, 'a')"));
			Assert.True(db.Reconnect());

			IDbTransaction transaction = db.BeginTransaction();
			db.Execute("INSERT INTO t VALUES (2, 'b')");
			transaction.Commit();
			// Setting the connection string again after the commit must leave the instance
			// connected, with both rows visible.
			db.ConnectionString = Servers.Mysql;
			Assert.True(db.IsConnected);
			Assert.Equal(2, Servers.Count(db));
		}

		[Fact]
		public void RethrownErrorRollsBackFirst()
		{
			db.RethrowException = true;
			Assert.ThrowsAny<Exception>(() => db.ExecuteList("INSERT INTO t VALUES (1, 'a'); INSERT INTO nosuch VALUES (2)"));

			// After the rethrow the instance still writes, and the id read back is 3, so row 1 was
			// rolled back before the exception left.
			Assert.Equal(1, db.Execute("INSERT INTO t VALUES (3, 'c')"));
			Assert.True(db.Disconnect());
			Assert.True(db.Reconnect());
			Assert.Equal("3", db.QueryElement("SELECT id FROM t"));
		}

		[Fact]
		public void HiddenErrorGoesToDebugOnly()
		{
			db.HideException = true;
			// Capture gives standard error first and Trace second, so a hidden error must show up
			// only in the second.
			string[] output = Servers.Capture(() => Assert.Equal(0, db.Execute("INSERT INTO nosuch VALUES (1)")));

			Assert.Equal("", output[0]);
			Assert.Contains("nosuch", output[1]);
		}

		[Fact]
		public void LeavingQueryEarlyClosesTheReader()
		{
			db.ExecuteList("INSERT INTO t VALUES (1, 'a'); INSERT INTO t VALUES (2, 'b')");
			foreach (object row in db.Query("SELECT * FROM t"))
			{
				break;
			}
			Assert.Equal(2, Servers.Count(db));
		}

		[Fact]
		public void QueryElementGivesTheDefaultForNull()
		{
			db.Execute("INSERT INTO t VALUES (1, NULL)");

			// A NULL column gives the supplied default, or null from the generic overload without
			// one.
			Assert.Equal("none", db.QueryElement("SELECT name FROM t", "none"));
			Assert.Null(db.QueryElement<string>("SELECT name FROM t"));
		}
	}
}
