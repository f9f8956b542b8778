using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CyvaRia;

namespace Example
{
	/// <summary>
	/// Computes the expression given on the command line, stores it with its result in an SQL CE
	/// database whose path is kept in the user settings, and lists what the database holds.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			Config2 config = new Config2();
			config.Load();
			string database = config["Database"];
			if (database == "")
			{
				database = Config2.GetUserPath("sdf");
				config["Database"] = database;
				config.Save();
			}

			string connStr = DbOperationsSqlSCe.BuildConnectionString(database);
			bool firstRun = !File.Exists(database);
			if (firstRun && !DbOperationsSqlSCe.CreateDB(connStr))
			{
				return 1;
			}
			DbOperationsSqlSCe db = new DbOperationsSqlSCe(connStr);
			if (!db.IsConnected)
			{
				return 1;
			}
			if (firstRun)
			{
				db.Execute("CREATE TABLE results (expression NVARCHAR(200), result NVARCHAR(200))");
			}

			string expression = string.Join(" ", args);
			string result;
			try
			{
				using (Evaluator evaluator = new Evaluator())
				{
					result = evaluator.EvaluateNumber(expression);
				}
			}
			catch (Exception xcp)
			{
				Console.Error.WriteLine(xcp.Message);
				return 1;
			}

			// Values from input reach SQL only as parameters.
			IDbCommand insert = db.Connection.CreateCommand();
			insert.CommandText = "INSERT INTO results (expression, result) VALUES (@expression, @result)";
			AddParameter(insert, "@expression", expression);
			AddParameter(insert, "@result", result);
			insert.ExecuteNonQuery();

			foreach (Dictionary<string, string> row in db.Query("SELECT expression, result FROM results"))
			{
				Console.WriteLine("{0} = {1}", row["expression"], row["result"]);
			}
			db.Disconnect();
			return 0;
		}

		static void AddParameter(IDbCommand command, string name, string value)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			parameter.Value = value;
			command.Parameters.Add(parameter);
		}
	}
}
