/*
 * Provides collection helpers that build dictionaries from sequences, skipping duplicate keys
 * instead of throwing, copy a range or fixed-size chunks out of a sequence, and return a randomly
 * ordered copy. ToDictionarySafe logs duplicates as errors but lets null input or selector
 * exceptions propagate. Both ToDictionaryExtraSafe overloads instead run one shared loop that
 * skips nulls and logs and swallows per-item failures. The only shared state is the logger and one
 * Random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALSAVO.RemoteAgent.Common.Utils.Arrays
{
    public static class ArrayHelper
    {
        private static readonly Logger.ILog s_log = Logger.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
        
        private static readonly System.Random s_random = new System.Random();

        public static IDictionary<K, V> ToDictionarySafe<K, V>(IEnumerable<V> values, Func<V, K> keySelector)
        {
            var dict = new Dictionary<K, V>();
            foreach (var val in values)
            {
                var key = keySelector(val);
                // On a duplicate key the first value is kept and later ones are logged and
                // dropped, so items a1 and a2 that both map to key a leave only a1.
                if (dict.ContainsKey(key))
                {
                    s_log.ErrorFormat("key already exist: [{0}-{1}]", key, val);
                    continue;
                }
                dict.Add(key, val);
            }
            return dict;
        }

        public static IDictionary<K, V> ToDictionaryExtraSafe<K, V>(this IEnumerable<V> values, Func<V, K> keySelector, IEqualityComparer<K> comparer)
        {
            var dict = new Dictionary<K, V>(comparer);
            return ToDictionaryExtraSafeInternal(values, keySelector, dict);
        }

        public static IDictionary<K, V> ToDictionaryExtraSafe<K, V>(this IEnumerable<V> values, Func<V, K> keySelector)
        {
            var dict = new Dictionary<K, V>();
            return ToDictionaryExtraSafeInternal<K, V>(values, keySelector, dict);
        }

        private static IDictionary<K, V> ToDictionaryExtraSafeInternal<K, V>(IEnumerable<V> values, Func<V, K> keySelector, Dictionary<K, V> dict)
        {
            // A null source yields an empty dictionary, which keeps any comparer it was given,
            // rather than an exception.
            if (values == null) return dict;
            foreach (var val in values)
            {
                try
                {
                    if (val == null) continue;
                    var key = keySelector(val);
                    // A null key skips the duplicate check, so dict.Add throws
                    // ArgumentNullException and the catch below logs it; that catch also covers
                    // keySelector throwing, so one bad item never stops the loop.
                    if (key != null && dict.ContainsKey(key))
                    {
                        s_log.WarnFormat("key already exist: [{0}-{1}]", key, val);
                        continue;
                    }
                    dict.Add(key, val);
                }
                catch (Exception e)
                {
                    s_log.WarnFormat("error ToDictionaryExtraSafe: e:{0} val:{1}]", e, val);
                }
            }
            return dict;
        }

        public static IEnumerable<T> Take<T>(int start, int count, IEnumerable<T> array)
        {
            var list = new List<T>();
            // Copies indices start through start+count-1, so start 2 with count 3 gives elements
            // 2, 3 and 4; ElementAt throws if the sequence is too short.
            for (var i = start; i < start + count; i++)
            {
                var e = array.ElementAt(i);
                list.Add(e);
            }
            return list;
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(IEnumerable<T> arrayToSplit, int chunkSize)
        {
            var array = arrayToSplit.ToArray();
            var newArr = new List<IEnumerable<T>>();
            // Produces full chunks, then one shorter tail: 10 items with chunkSize 3 give count 3
            // and remainder 1, so chunks of 3, 3, 3 and 1. A chunkSize of 0 throws
            // DivideByZeroException here.
            var count = array.Count() / chunkSize;
            var remainder = array.Count()%chunkSize;
            for (var i = 0; i < count; i++)
            {
                var newChunk = new T[chunkSize];
                var start = i*chunkSize;
                Array.Copy(array, start, newChunk, 0, chunkSize);
                newArr.Add(newChunk);
            }
            if (remainder == 0) return newArr;
            {
                var newChunk = new T[remainder];
                var start = count*chunkSize;
                Array.Copy(array, start, newChunk, 0, remainder);
                newArr.Add(newChunk);
            }

            return newArr;
        }

        public static T[] Shuffle<T>(this IEnumerable<T> source)
        {
            // Sorts by a random key drawn per element into a new array, leaving the source order
            // unchanged.
            return source.OrderBy(x => s_random.Next()).ToArray();
        }
    }
}
