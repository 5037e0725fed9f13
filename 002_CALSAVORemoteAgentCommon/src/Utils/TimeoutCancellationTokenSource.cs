using System;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// Canceled once the timeout has passed since it was created.
    /// </summary>
    public class TimeoutCancellationTokenSource : ICancellationToken
    {
        private readonly DateTime m_deadline;

        public TimeoutCancellationTokenSource(TimeSpan timeout)
        {
            m_deadline = DateTime.UtcNow + timeout;
        }

        public bool IsCanceled
        {
            get { return DateTime.UtcNow >= m_deadline; }
        }
    }
}
