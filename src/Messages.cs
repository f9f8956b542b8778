using System;
using System.Diagnostics;

namespace CyvaRia
{
	/// <summary>
	/// The one shared sink for the library's messages: errors go to standard error, debug lines
	/// to System.Diagnostics.Trace only.
	/// </summary>
	public class Messages
	{
		private static readonly Messages instance = new Messages();

		private Messages() { }

		public static Messages GetInstance()
		{
			return instance;
		}

		public void Error(string msg)
		{
			Console.Error.WriteLine(msg);
		}

		public void Error(Exception xcp)
		{
			Error(Describe(xcp));
		}

		public void Debug(string msg)
		{
			Trace.WriteLine(msg);
		}

		public void Debug(Exception xcp)
		{
			Debug(Describe(xcp));
		}

		private static string Describe(Exception xcp)
		{
			return xcp.GetType().FullName + ": " + xcp.Message;
		}
	}
}
