// Stand-in for JRO (Jet Replication Objects), a Windows COM interop assembly that cannot be had
// here. It does not compact: it copies the source database file to the destination, so that the
// caller's own file moves run for real.
using System.Data.Common;
using System.IO;

namespace JRO
{
	public interface JetEngine
	{
		void CompactDatabase(string SourceConnection, string Destconnection);
	}

	public class JetEngineClass : JetEngine
	{
		/// <summary>
		/// Copies the Data Source of the first connection string to the Data Source of the second;
		/// fails where the destination exists.
		/// </summary>
		public void CompactDatabase(string SourceConnection, string Destconnection)
		{
			File.Copy(DataSource(SourceConnection), DataSource(Destconnection), false);
		}

		private static string DataSource(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			return (string)builder["Data Source"];
		}
	}
}
