using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace CyvaRia
{
	/// <summary>
	/// Base for the provider classes. One connection and one reused command per instance; every
	/// query method overwrites command.CommandText, so an instance must not run two queries at
	/// once.
	/// </summary>
	public abstract class DbOperations
	{
		protected string connectionString = "";
		protected IDbConnection connection;
		protected IDbCommand command;
		protected bool isConnected;
		/// <summary>
		/// With rethrowException false, failures are only logged and each query method returns its
		/// empty or default result, so callers cannot tell an error from an empty result.
		/// </summary>
		private bool rethrowException = false;
		private bool hideException = false;

		protected DbOperations() { }

		protected DbOperations(string connectionString)
		{
			this.connectionString = connectionString;
			// Connecting from the constructor calls the abstract _connect before the derived
			// constructor body has run.
			Connect();
		}

		protected abstract void _connect();
		protected abstract void _disconnect();

		protected bool Connect()
		{
			// A second call drops the current connection first, rolling back any open transaction.
			if (isConnected)
			{
				Disconnect();
			}
			// An empty connection string leaves the instance unconnected without logging an error.
			if (connectionString.Length == 0)
			{
				return false;
			}
			try
			{
				_connect();
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
				return false;
			}
			isConnected = true;
			return true;
		}

		public bool Disconnect()
		{
			if (!isConnected)
			{
				return true;
			}
			// An open transaction is rolled back here, so uncommitted work is lost on disconnect
			// or reconnect. A transaction the caller already finished is refused by the provider
			// and only detached.
			if (command.Transaction != null)
			{
				try
				{
					command.Transaction.Rollback();
				}
				catch (InvalidOperationException)
				{
				}
				command.Transaction = null;
			}
			// The command is detached before the provider cleanup so it no longer points at the
			// closed connection.
			command.Connection = null;
			_disconnect();
			connection.Close();
			isConnected = false;
			return true;
		}

		/// <summary>
		/// Reopens the connection object created by the last _connect rather than building a new
		/// one, so a ConnectionString change made without Connect has no effect here. It needs a
		/// prior successful Connect, since connection and command are null until then.
		/// </summary>
		public bool Reconnect()
		{
			if (isConnected)
			{
				Disconnect();
			}
			try
			{
				connection.Open();
				command.Connection = connection;
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
				return false;
			}
			isConnected = true;
			return true;
		}

		public virtual IDbConnection Connection
		{
			get { return connection; }
		}

		public bool IsConnected
		{
			get { return isConnected; }
		}

		public string ConnectionString
		{
			get
			{
				return connectionString;
			}
			set
			{
				connectionString = value;
				// Setting the string reconnects at once; a failed connect is reported through
				// ErrorHandler and leaves IsConnected false.
				Connect();
			}
		}

		/// <summary>
		/// Overwrites the connection string of dbOp and leaves it disconnected afterwards, whether
		/// or not the test succeeded.
		/// </summary>
		public static bool TestConnection(string connectionString, DbOperations dbOp)
		{
			if (connectionString.Length == 0)
			{
				return false;
			}
			if (dbOp == null)
			{
				throw new NotSupportedException("DbOperation object was not created");
			}
			dbOp.connectionString = connectionString;
			bool isOk = dbOp.Connect();
			dbOp.Disconnect();

			return isOk;
		}

		public bool RethrowException
		{
			get { return rethrowException; }
			set { rethrowException = value; }
		}

		public bool HideException
		{
			get { return hideException; }
			set { hideException = value; }
		}

		protected void ErrorHandler(string msg)
		{
			if (hideException)
			{
				Messages.GetInstance().Debug(msg);
			}
			else
			{
				Messages.GetInstance().Error(msg);
			}

			if (rethrowException)
			{
				// A plain message has no original exception, so it is thrown as
				// InvalidCastException; the callers use this overload for type mismatches.
				throw new InvalidCastException(msg);
			}
		}

		protected void ErrorHandler(Exception xcp)
		{
			if (hideException)
			{
				Messages.GetInstance().Debug(xcp);
			}
			else
			{
				Messages.GetInstance().Error(xcp);
			}

			if (rethrowException)
			{
				// Throwing the caught object again resets its stack trace to this method.
				throw xcp;
			}
		}

		/// <summary>
		/// Execute a select query and return the first value of the first row
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public string QueryElement(StringBuilder query)
		{
			return QueryElement(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public string QueryElement(string query)
		{
			string rs = "";
			try
			{
				// Returns "" both for a DB null and for a failed query.
				command.CommandText = query;
				object val = command.ExecuteScalar();
				if (!Convert.IsDBNull(val))
				{
					rs = Convert.ToString(val);
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			return rs;
		}
				
		/// <summary>
		/// Execute a select query and return the first value of the first row
		/// </summary>
		/// <param name="query"></param>
		/// <param name="type">The expected return type</param>
		/// <returns></returns>
		[Obsolete]
		public object QueryElement(StringBuilder query, Type type)
		{
			return QueryElement(query.ToString(), type);
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row
		/// </summary>
		/// <param name="query"></param>
		/// <param name="type">The expected return type</param>
		/// <returns></returns>
		[Obsolete]
		public object QueryElement(string query, Type type)
		{
			object rs = null;
			try
			{
				command.CommandText = query;
				rs = command.ExecuteScalar();
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			// If ExecuteScalar throws and the error is not rethrown, rs stays null.
			if (rs == null || rs is DBNull)
			{
				return null;
			}
			// The type must match exactly; a derived type is reported as an invalid conversion but
			// is still returned.
			if (!rs.GetType().Equals(type))
			{
				ErrorHandler("Invalid conversion from " + rs.GetType().ToString() + " to " + type.ToString());
			}
			return rs;
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row as specified type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public T QueryElement<T>(StringBuilder query) where T : class
		{
			return QueryElement<T>(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row as specified type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public T QueryElement<T>(string query) where T : class
		{
			object rs = null;
			try
			{
				command.CommandText = query;
				rs = command.ExecuteScalar();
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			// With no rows ExecuteScalar returns null, which is treated like DB null.
			if (rs == null || rs is DBNull)
			{
				return default(T);
			}
			// On a type mismatch the error is logged and, unless rethrown, the "as" cast yields
			// null.
			if (!(rs is T))
			{
				ErrorHandler("Invalid conversion from " + rs.GetType().ToString() + " to " + typeof(T).Name);
			}
			return rs as T;
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row as specified type. 
		/// If the return value is null (DB null => DBNull object) then return the default value for null.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public T QueryElement<T>(StringBuilder query, T defaultForNull)
		{
			return QueryElement<T>(query.ToString(), defaultForNull);
		}
		/// <summary>
		/// Execute a select query and return the first value of the first row as specified type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public T QueryElement<T>(string query, T defaultForNull)
		{
			object rs = null;
			try
			{
				command.CommandText = query;
				rs = command.ExecuteScalar();
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			// A failed query and a query with no rows both leave null, which is not T, so the
			// default is returned.
			if ((rs is DBNull) || (!(rs is T)))
			{
				return defaultForNull;
			}
			return (T)rs;
		}

		/// <summary>
		/// Execute a select query and return the first value of every row. The result will be a row matrix.
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<string> QueryColumn(StringBuilder query)
		{
			return QueryColumn(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the first value of every row. The result will be a row matrix.
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<string> QueryColumn(string query)
		{
			List<string> result = new List<string>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				while (r.Read())
				{
					object val = r.GetValue(0);
					if (Convert.IsDBNull(val))
					{
						// DB nulls become "", so a null and an empty string look the same in the
						// result.
						result.Add("");
					}
					else
					{
						result.Add(Convert.ToString(val));
					}
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					// The reader is closed in finally because the shared command cannot run
					// another query while a reader is open.
					r.Close();
				}
			}
			return result;
		}
		/// <summary>
		/// Execute a select query and return the first value of every row as the specified type. 
		/// The result will be a row matrix.
		/// If value is DBNull set null, else if the value cannot be converted into specified type
		/// an error will be set.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<T> QueryColumn<T>(StringBuilder query) where T : class
		{
			return QueryColumn<T>(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the first value of every row as the specified type. 
		/// The result will be a row matrix.
		/// If value is DBNull set null, else if the value cannot be converted into specified type
		/// an error will be set.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<T> QueryColumn<T>(string query) where T : class
		{
			List<T> result = new List<T>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				while (r.Read())
				{
					object val = r.GetValue(0);
					if (Convert.IsDBNull(val))
					{
						result.Add(null);
					}
					else
					{
						if (!(val is T))
						{
							ErrorHandler("Invalid conversion from " + val.GetType().ToString() + " to " + typeof(T).Name);
						}
						// A value of the wrong type is added as null after the error is logged, so
						// the list still holds one entry per row.
						result.Add(val as T);
					}
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}
		/// <summary>
		/// Execute a select query and return the first value of every row as the specified type. 
		/// The result will be a row matrix.
		/// If value is DBNull set the default value for null, else if the value cannot be converted into specified type
		/// the default value for null will be set and an error as well.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<T> QueryColumn<T>(StringBuilder query, T defaultForNull)
		{
			return QueryColumn<T>(query.ToString(), defaultForNull);
		}
		/// <summary>
		/// Execute a select query and return the first value of every row as the specified type. 
		/// The result will be a row matrix.
		/// If value is DBNull set the default value for null, else if the value cannot be converted into specified type
		/// the default value for null will be set and an error as well.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<T> QueryColumn<T>(string query, T defaultForNull)
		{
			List<T> result = new List<T>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				while (r.Read())
				{
					object val = r.GetValue(0);
					if (Convert.IsDBNull(val))
					{
						result.Add(defaultForNull);
					}
					else
					{
						if (!(val is T))
						{
							ErrorHandler("Invalid conversion from " + val.GetType().ToString() + " to " + typeof(T).Name);
							result.Add(defaultForNull);
						}
						else
						{
							result.Add((T)val);
						}
					}
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Execute a select query and return the first matching row ass a dictionary. 
		/// Key: column name
		/// Value: value
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public Dictionary<string, string> QueryRow(StringBuilder query)
		{
			return QueryRow(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the first matching row ass a dictionary. 
		/// Key: column name
		/// Value: value
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public Dictionary<string, string> QueryRow(string query)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				// Only the first row is read; with no rows the dictionary is empty.
				if (r.Read())
				{
					object val;
					for (int i = 0; i < r.FieldCount; i++)
					{
						val = r.GetValue(i);
						if (Convert.IsDBNull(val))
						{
							// Duplicate column names, as from a join without aliases, keep the
							// value of the last such column.
							result[r.GetName(i)] = "";
						}
						else
						{
							result[r.GetName(i)] = Convert.ToString(val);
						}
					}
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}
		/// <summary>
		/// Execute a select query and return the first matching row ass a dictionary. 
		/// Key: column name
		/// Value: value as the specified type. 
		/// If value is DBNull set the default value for null, else if the value cannot be converted into specified type
		/// the default value for null will be set and an error as well.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public Dictionary<string, T> QueryRow<T>(StringBuilder query, T defaultForNull)
		{
			return QueryRow<T>(query.ToString(), defaultForNull);
		}
		/// <summary>
		/// Execute a select query and return the first matching row ass a dictionary. 
		/// Key: column name
		/// Value: value as the specified type. 
		/// If value is DBNull set the default value for null, else if the value cannot be converted into specified type
		/// the default value for null will be set and an error as well.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public Dictionary<string, T> QueryRow<T>(string query, T defaultForNull)
		{
			Dictionary<string, T> result = new Dictionary<string, T>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				if (r.Read())
				{
					object val;
					for (int i = 0; i < r.FieldCount; i++)
					{
						val = r.GetValue(i);
						if (Convert.IsDBNull(val))
						{
							result[r.GetName(i)] = defaultForNull;
						}
						else if (val is T)
						{
							result[r.GetName(i)] = (T)val;
						}
						else
						{
							ErrorHandler("Invalid conversion from " + val.GetType().ToString() + " to " + typeof(T).Name);
							result[r.GetName(i)] = defaultForNull;
						}
					}
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}
		
		/// <summary>
		/// Execute a select query and return the result as a matrix (list of rows with column name and value).
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<Dictionary<string, string>> QueryMatrix(StringBuilder query)
		{
			return QueryMatrix(query.ToString());
		}
		/// <summary>
		/// Execute a select query and return the result as a matrix (list of rows with column name and value).
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<Dictionary<string, string>> QueryMatrix(string query)
		{
			List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				while (r.Read())
				{
					Dictionary<string, string> row = new Dictionary<string, string>();
					object val;
					for (int i = 0; i < r.FieldCount; i++)
					{
						val = r.GetValue(i);
						if (Convert.IsDBNull(val))
						{
							row[r.GetName(i)] = "";
						}
						else
						{
							row[r.GetName(i)] = Convert.ToString(val);
						}
					}
					result.Add(row);
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}
		/// <summary>
		/// Execute a select query and return the result as a matrix (list of rows with column name and value).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<Dictionary<string, T>> QueryMatrix<T>(StringBuilder query, T defaultForNull)
		{
			return QueryMatrix<T>(query.ToString(), defaultForNull);
		}
		/// <summary>
		/// Execute a select query and return the result as a matrix (list of rows with column name and value).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <returns></returns>
		public List<Dictionary<string, T>> QueryMatrix<T>(string query, T defaultForNull)
		{
			List<Dictionary<string, T>> result = new List<Dictionary<string, T>>();
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
				while (r.Read())
				{
					Dictionary<string, T> row = new Dictionary<string, T>();
					object val;
					for (int i = 0; i < r.FieldCount; i++)
					{
						val = r.GetValue(i);
						if (Convert.IsDBNull(val))
						{
							row[r.GetName(i)] = defaultForNull;
						}
						else if (val is T)
						{
							row[r.GetName(i)] = (T)val;
						}
						else
						{
							ErrorHandler("Invalid conversion from " + val.GetType().ToString() + " to " + typeof(T).Name);
							row[r.GetName(i)] = defaultForNull;
						}
					}
					result.Add(row);
				}
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// The query runs on the first MoveNext, not at the call. The reader is closed when the
		/// loop ends, also when the caller leaves it early.
		/// </summary>
		public System.Collections.IEnumerable Query(string query)
		{
			IDataReader r = null;
			try
			{
				command.CommandText = query;
				r = command.ExecuteReader();
			}
			catch (Exception xcp)
			{
				// r is always null here because ExecuteReader is the only call that could have set
				// it.
				if (r != null)
				{
					r.Close();
				}
				ErrorHandler(xcp);
				yield break;
			}
			object val;
			Dictionary<string, string> row;
			try
			{
				while (r.Read())
				{
					row = new Dictionary<string, string>();
					for (int i = 0; i < r.FieldCount; i++)
					{
						val = r.GetValue(i);
						if (Convert.IsDBNull(val))
						{
							row[r.GetName(i)] = "";
						}
						else
						{
							row[r.GetName(i)] = Convert.ToString(val);
						}
					}
					yield return row;
				}
			}
			finally
			{
				r.Close();
			}
		}

		public int Execute(StringBuilder query)
		{
			return Execute(query.ToString());
		}
		public int Execute(string query)
		{
			int rowsAffected = 0;
			try
			{
				command.CommandText = query;
				rowsAffected = command.ExecuteNonQuery();
			}
			catch (Exception xcp)
			{
				ErrorHandler(xcp);
			}
			return rowsAffected;
		}

		/// <summary>
		/// The transaction is attached to the shared command, so every later command on this
		/// instance runs inside it until it is committed or rolled back.
		/// </summary>
		public IDbTransaction BeginTransaction()
		{
			IDbTransaction t = connection.BeginTransaction();
			command.Transaction = t;
			return t;
		}
		public bool ExecuteList(string querys)
		{
			// The split is plain text, so a ';' inside a string literal also splits the statement.
			return Execute(querys.Split(';'), true);
		}
		public bool Execute(string[] querys)
		{
			return Execute(querys, true);
		}
		public bool ExecuteList(string querys, bool ownTransaction)
		{
			return Execute(querys.Split(';'), ownTransaction);
		}
		/// <summary>
		/// With ownTransaction false, the statements before a failing one stay applied unless the
		/// caller rolls back its own transaction.
		/// </summary>
		public bool Execute(string[] querys, bool ownTransaction)
		{
			IDbTransaction transaction = null;
			if (ownTransaction)
			{
				transaction = BeginTransaction();
			}
			try
			{
				foreach (string query in querys)
				{
					// A blank statement, as after a trailing ';', is not sent.
					if (query.Trim().Length == 0)
					{
						continue;
					}
					command.CommandText = query;
					command.ExecuteNonQuery();
				}
				if (ownTransaction && transaction != null)
				{
					// The finished transaction is detached, so that later commands run on their own.
					transaction.Commit();
					command.Transaction = null;
				}
			}
			catch (Exception xcp)
			{
				// The rollback comes before ErrorHandler, which may rethrow.
				if (ownTransaction && transaction != null)
				{
					transaction.Rollback();
					command.Transaction = null;
				}
				ErrorHandler(xcp);
				return false;
			}
			return true;
		}
	}
}
