using System;
using System.Diagnostics;

namespace Tvt.Util.Log
{
	/// <summary>
	/// Severity of a log line.
	/// </summary>
	public enum Level { SEVERE, WARNING, INFO }

	/// <summary>
	/// Writes log lines through System.Diagnostics.Trace, prefixed with the level and the logger's name.
	/// </summary>
	public class Logger
	{
		private static readonly Logger defaultLogger = new Logger("Tvsu");
		private readonly string name;

		public Logger(string name)
		{
			this.name = name;
		}

		public void Log(Level level, string message, Exception e = null)
		{
			Trace.WriteLine(string.Format("{0:s} {1} [{2}] {3}{4}", DateTime.Now, level, name, message, e == null ? "" : "\n\t" + e));
		}

		public static void Info(string message, Exception e = null)
		{
			defaultLogger.Log(Level.INFO, message, e);
		}
	}

	/// <summary>
	/// The logger a component holds: Info lines and the Logger it hands on.
	/// </summary>
	public class LogWrapper
	{
		public Logger Logger { get; private set; }

		public LogWrapper(string name)
		{
			Logger = new Logger(name);
		}

		public void Info(string message, Exception e = null)
		{
			Logger.Log(Level.INFO, message, e);
		}
	}
}
