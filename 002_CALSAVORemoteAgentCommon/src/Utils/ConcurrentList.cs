using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// A list that threads may add to at once; enumerating it reads a copy.
    /// </summary>
    public class ConcurrentList<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();

        public void Add(T item)
        {
            lock (m_items)
            {
                m_items.Add(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (m_items)
            {
                return m_items.ToArray().AsEnumerable().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
