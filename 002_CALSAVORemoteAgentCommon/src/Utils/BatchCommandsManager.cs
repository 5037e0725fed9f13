/*
 * Keeps a remaining byte budget for a batch, starting at 300 MB, with all reads and changes under
 * one lock; a null budget means no limit.
 */
using System.Collections.Concurrent;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public class BatchCommandsManager
    {
        public const long MAX_TOTAL_SIZE_FOR_BATCH = 314572800L; //< 300 MB

        private readonly object m_locker = new object();
        private long? m_maxTotalSize = BatchCommandsManager.MAX_TOTAL_SIZE_FOR_BATCH;

        public long? MaxTotalSize
        {
            get
            {
                lock (m_locker) { return m_maxTotalSize; }

            }

            set
            {
                // Setting 0 stores null, so DecreaseMaxTotalSizeBy then accepts any size.
                lock (m_locker) { m_maxTotalSize = value == 0 ? null : value; }
            }
        }

        public bool DecreaseMaxTotalSizeBy(long dataDize)
        {
            lock (m_locker)
            {
                if (m_maxTotalSize == null) { return true; }

                // A size larger than what is left is refused and leaves the budget unchanged; for
                // example, 100 left and 150 asked returns false.
                if (m_maxTotalSize < dataDize) { return false; }

                m_maxTotalSize = m_maxTotalSize - dataDize;
                return true;
            }
        }
    }// class BatchCommandsManager

}
