using System;
using System.IO;

namespace CALSAVO.RemoteAgent.Common.Logger
{
    /// <summary>
    /// Hands out loggers that write level, logger name and message as one line to stderr.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Log(type.FullName);
        }

        //*******************************************************************************************************
        private class Log : ILog
        {
            private static readonly object s_locker = new object();
            private readonly string m_name;

            public Log(string name)
            {
                m_name = name;
            }

            public void Debug(string format, params object[] args) { Write("DEBUG", null, format, args); }
            public void DebugFormat(string format, params object[] args) { Write("DEBUG", null, format, args); }
            public void Info(string format, params object[] args) { Write("INFO", null, format, args); }
            public void InfoFormat(string format, params object[] args) { Write("INFO", null, format, args); }
            public void WarnFormat(string format, params object[] args) { Write("WARN", null, format, args); }
            public void Error(string format, params object[] args) { Write("ERROR", null, format, args); }
            public void Error(string message, Exception ex) { Write("ERROR", ex, message, null); }
            public void Error(Exception ex, string format, params object[] args) { Write("ERROR", ex, format, args); }
            public void ErrorFormat(string format, params object[] args) { Write("ERROR", null, format, args); }

            private void Write(string level, Exception ex, string format, object[] args)
            {
                string message = format;
                // A message with braces but no arguments, or a format that does not fit its
                // arguments, is written as given.
                if (args != null && args.Length > 0)
                {
                    try { message = string.Format(format, args); }
                    catch (FormatException) { message = format + " " + string.Join(" ", args); }
                }
                if (ex != null)
                {
                    message += " " + ex;
                }
                lock (s_locker)
                {
                    TextWriter writer = Console.Error;
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} - {3}", DateTime.Now, level, m_name, message);
                }
            }
        }
    }
}
