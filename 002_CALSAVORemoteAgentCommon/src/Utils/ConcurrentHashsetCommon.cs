using System.Collections.Concurrent;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// A set that threads may add to and look in at once.
    /// </summary>
    public class ConcurrentHashsetCommon<T>
    {
        private readonly ConcurrentDictionary<T, byte> m_items = new ConcurrentDictionary<T, byte>();

        public bool Add(T item)
        {
            return m_items.TryAdd(item, 0);
        }

        public bool Contains(T item)
        {
            return m_items.ContainsKey(item);
        }
    }
}
