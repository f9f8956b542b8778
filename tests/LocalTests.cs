/*
 * Exercises the library parts that run without a server: the SQL CE database life cycle, Access
 * connection strings, .mdb compaction, the Evaluator and the Wait progress dialog. Each test that
 * writes files gets its own folder from NewFolder under the temp path, so nothing left by another
 * run is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyvaRia;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// The parts that need no server: SQL CE, Access, the Evaluator and the progress dialog.
	/// </summary>
	public class LocalTests
	{
		static string NewFolder()
		{
			// The N format gives 32 hex digits with no hyphens, which makes a unique folder name.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void SqlCeCreateWriteReadVerifyCompactRepair()
		{
			string database = Path.Combine(NewFolder(), "data.sdf");
			string connStr = DbOperationsSqlSCe.BuildConnectionString(database);
			Assert.True(DbOperationsSqlSCe.CreateDB(connStr));

			DbOperationsSqlSCe db = new DbOperationsSqlSCe(connStr);
			Assert.True(db.IsConnected);
			db.Execute("CREATE TABLE t (id INT, name NVARCHAR(20))");
			Assert.True(db.ExecuteList("INSERT INTO t VALUES (1, 'one'); INSERT INTO t VALUES (2, 'two')"));
			Assert.Equal(new[] { "one", "two" }, db.QueryColumn("SELECT name FROM t ORDER BY id"));
			// Disconnect first, because verifying, compacting and repairing each open their own
			// connections to the file.
			Assert.True(db.Disconnect());

			Assert.True(DbOperationsSqlSCe.VerifyDB(connStr));
			// A null destination compacts in place, and the previous file is expected to stay
			// beside it with _big appended.
			Assert.True(DbOperationsSqlSCe.CompactDB(database, null));
			Assert.True(File.Exists(database + "_big"));
			Assert.True(DbOperationsSqlSCe.RepairDB(connStr));
			Assert.True(db.Reconnect());
			Assert.Equal("2", db.QueryElement("SELECT COUNT(*) FROM t"));
		}

		[Fact]
		public void AccessConnectionStrings()
		{
			Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=data.mdb;User ID=;Jet OLEDB:Database Password=\"\";Mode=ReadWrite;",
				DbOperationsOleDb.BuildConnectionString("data"));
			// A name that already has its extension is kept as written, and the password goes
			// between double quotes.
			Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=Data.MDB;User ID=;Jet OLEDB:Database Password=\"pw\";Mode=ReadWrite;",
				DbOperationsOleDb.BuildConnectionString("Data.MDB", "pw"));
#pragma warning disable 612
			// The obsolete overload writes the user ID but no password part; warning 612 is
			// silenced around it.
			Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=data.mdb;User ID=me;Mode=ReadWrite;",
				DbOperationsOleDb.BuildConnectionString(OleDbConnParam.DbServerTypes.ACCESS, "data", "me", ""));
#pragma warning restore 612
			Assert.Equal("", DbOperationsOleDb.BuildConnectionString(""));
		}

		[Fact]
		public void CompactMdbKeepsTheOriginalAsBig()
		{
			string path = Path.Combine(NewFolder(), "data.mdb");
			File.WriteAllText(path, "access data");

			// The JRO engine in use copies rather than compacts, so the kept _big file and the new
			// file hold the same text, and no _compacted file is left behind.
			Assert.True(DbOperationsOleDb.CompactMDB(path, "pw"));
			Assert.Equal("access data", File.ReadAllText(path + "_big"));
			Assert.Equal("access data", File.ReadAllText(path));
			Assert.False(File.Exists(path + "_compacted"));
		}

		[Fact]
		public void Evaluator()
		{
			using (Evaluator evaluator = new Evaluator())
			{
				Assert.Equal("14", evaluator.EvaluateNumber("2 * (3 + 4)"));
				Assert.Equal("0", evaluator.EvaluateNumber(""));
				Assert.True(evaluator.Evaluate<bool>("bool", "return 1 < 2;"));
				Assert.ThrowsAny<Exception>(() => evaluator.EvaluateNumber("2 +"));
				Assert.Equal("3", evaluator.EvaluateNumber("Math.Sqrt(9)"));
				// Math calls are accepted, but reading DateTime is expected to be refused with
				// ArgumentException.
				Assert.Throws<ArgumentException>(() => evaluator.EvaluateNumber("DateTime.Now.Year"));

				// The return type and body are given once; each EvalPrepared call passes its array
				// as x, so 2.0 * 3.0 gives 6 and 2.5 * 4.0 gives 10.
				evaluator.Prepare("double", "return (double)x[0] * (double)x[1];");
				Assert.Equal(6.0, evaluator.EvalPrepared<double>(new object[] { 2.0, 3.0 }));
				Assert.Equal(10.0, evaluator.EvalPrepared<double>(new object[] { 2.5, 4.0 }));
			}
		}

		[Fact]
		public void WaitShowsStepsAndResets()
		{
			Wait wait = new Wait();
			wait.Min = 10;
			wait.Max = 20;
			wait.Step = 3;
			wait.Show();
			Assert.Contains(Application.OpenForms.Cast<Form>(), form => form.Name == "WaitForm" && form.Visible);

			// Starting from Min 10 with Step 3, the bar reads 13 and then 16; stepping down gives
			// 13, and after Reset it starts again from 10.
			Assert.Equal(13, wait.Inc());
			Assert.Equal(16, wait.Inc());
			wait.IsSteppingUp = false;
			Assert.Equal(13, wait.Inc());
			wait.Reset();
			wait.IsSteppingUp = true;
			Assert.Equal(13, wait.Inc());
			wait.Close();
		}
	}
}
