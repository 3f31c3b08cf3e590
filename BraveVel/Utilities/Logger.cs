using System;
using System.Diagnostics;
using System.IO;

namespace BraveVel
{
    /// <summary>
    /// Writes tagged log lines to BraveVel.log in the temp folder and to the trace listeners. The
    /// message is a format string when it holds {0}; otherwise the arguments follow it.
    /// </summary>
    public static class Logger
    {
        private static readonly object mLocker = new object();

        /// <summary>
        /// The temp folder is fixed for the run, so the path is found (and the folder made) once.
        /// </summary>
        public static readonly string LogPath = Path.Combine(FileUtil.GetTmpFolder(), "BraveVel.log");

        public static void Debug(string tag, string format, params object[] args)
        {
            Write("D", tag, format, args);
        }

        public static void Error(string tag, string format, params object[] args)
        {
            Write("E", tag, format, args);
        }

        public static void Exception(string tag, Exception e)
        {
            Write("E", tag, e.ToString(), null);
        }

        private static void Write(string level, string tag, string format, object[] args)
        {
            string message = format;
            if (args != null && args.Length > 0)
            {
                // Calls are written both as (tag, format, values) and as (tag, method, message).
                message = format.Contains("{0}") ? string.Format(format, args) : format + " " + string.Join(" ", args);
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, tag, message);
            Trace.WriteLine(line);
            lock (mLocker)
            {
                try
                {
                    File.AppendAllText(LogPath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
