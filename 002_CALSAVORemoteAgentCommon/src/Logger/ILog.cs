using System;

namespace CALSAVO.RemoteAgent.Common.Logger
{
    /// <summary>
    /// Logging calls used across the agent; messages are composite format strings.
    /// </summary>
    public interface ILog
    {
        void Debug(string format, params object[] args);
        void DebugFormat(string format, params object[] args);
        void Info(string format, params object[] args);
        void InfoFormat(string format, params object[] args);
        void WarnFormat(string format, params object[] args);
        void Error(string format, params object[] args);
        void Error(string message, Exception ex);
        void Error(Exception ex, string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }
}
