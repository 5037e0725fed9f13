using System;
using System.Collections.Generic;
using System.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis
{
    public static class CollectionHelper
    {
        #region Constants

        /// <summary>
        /// Default sentinel for the parent id of a process whose parent link was cut.
        /// GetFakeProcessFlag counts down from here until it finds a value no real process uses.
        /// </summary>
        private const int FAKE_PROCESS_FLAG_DEFAULT = 9999;

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// The dictionary is not changed structurally while it is enumerated. Only PPID values are
        /// rewritten, so the foreach stays valid.
        /// </summary>
        public static void RemoveCircularLinks(
            this IDictionary<int, MemoryAnalysisProcessEntity> collection,
            Func<int, int> getParentValue,
             int fakeProcessFlag)
        {
            foreach (var child in collection)
            {
                int circularToRemove;
                // Each key is checked on its own. A cycle reached from several members is fixed at
                // the first of them, and the later checks then end at the sentinel.
                if (IsCircularFloydAlgorithm(child.Key, getParentValue, out circularToRemove))
                {
                    RemoveCircularity(circularToRemove, collection, fakeProcessFlag);
                }
            }
        }

        private static void RemoveCircularity(
            int pID,
            IDictionary<int, MemoryAnalysisProcessEntity> processDict, int fakeProcessFlag)
        {
            processDict[pID].PPID = fakeProcessFlag.ToString();
        }

        /// <summary>
        /// Returns the highest value at or below 9999 that appears in no PID or PPID. For example,
        /// if 9999 and 9998 are in use, the result is 9997. The search gives up after 9999 tries.
        /// </summary>
        public static int GetFakeProcessFlag(IDictionary<int, MemoryAnalysisProcessEntity> processDict)
        {
            var fakeProcessFlag = FAKE_PROCESS_FLAG_DEFAULT;
            var isAvailable = true;
            for (int i = 0; i < FAKE_PROCESS_FLAG_DEFAULT && isAvailable; i++)
            {
                isAvailable = processDict.Values.Any(t => t.PID == fakeProcessFlag.ToString()
                || t.PPID == fakeProcessFlag.ToString());
                if (isAvailable)
                {
                    fakeProcessFlag = fakeProcessFlag - 1;
                }
            }

            return fakeProcessFlag;
        }

        /// <summary>
        /// Keeps the first value for each key and drops later duplicates instead of throwing as
        /// ToDictionary would.
        /// </summary>
        public static IDictionary<K, V> ToDictionarySafe<K, V>(
            IEnumerable<V> values, Func<V, K> keySelector)
        {
            var dict = new Dictionary<K, V>();

            foreach (var val in values)
            {
                var key = keySelector(val);
                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, val);
                }
            }

            return dict;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This method uses Floyd's cycle detection algorithm to find and reject circularity of parents
        /// </summary>
        /// <param name="firstChildValue">value of pid or ppid to start algorithm</param>
        /// <param name="getParentValue">delegate method to fnd parent value</param>
        /// <param name="circularToRemove">if circular detected returns the value to remove circularity</param>
        /// <returns></returns>
        private static bool IsCircularFloydAlgorithm(
            int firstChildValue,
            Func<int, int> getParentValue,
            out int circularToRemove)
        {
            // A process that is its own parent is a cycle of length one. It is cut at once.
            if (firstChildValue == getParentValue(firstChildValue))
            {
                circularToRemove = firstChildValue;
                return true;
            }

            // get ancestor child parent
            int child = getParentValue(firstChildValue);
            // The hare moves two parent steps for every one step of the tortoise. Chains always
            // meet, because every path ends either in a cycle or at the sentinel, which points to
            // itself.
            int ancestor = getParentValue(getParentValue(firstChildValue));

            // loop to find a common ancestor between child and ancestor parent
            while (!child.Equals(ancestor))
            {
                child = getParentValue(child);
                ancestor = getParentValue(getParentValue(ancestor));
            }

            // set counter to get the lenget of the loop
            int loopCount = 0;

            // loop to get lengght of the loop from the start point to the detected end point
            child = firstChildValue;
            // Walking again from the start, at equal speed, the two pointers meet at the first
            // node of the loop.
            while (!child.Equals(ancestor))
            {
                child = getParentValue(child);
                ancestor = getParentValue(ancestor);
                loopCount++;
            }

            // set total lenghth of the loop to one element
            int length = 1;
            ancestor = getParentValue(child);

            // loop to get the total lenght of the loop
            while (!child.Equals(ancestor))
            {
                ancestor = getParentValue(ancestor);
                length++;
            }

            // if circular loop is one element the discard
            if (length == 1)
            {
                circularToRemove = Int32.MaxValue;
                return false;
            }

            // loop to set points of start point and
            // next point to lowest element of the the loop
            var temp1 = child; // the start point
            // Walks the whole cycle and keeps the smallest id. The lowest PID is the one whose
            // parent link gets cut, so the choice does not depend on where the walk started.
            child = circularToRemove = getParentValue(child); // the first one of the loop
            while (!child.Equals(temp1))
            {
                child = getParentValue(child);
                if (child < circularToRemove)
                {
                    circularToRemove = child;
                }
            }

            // element with lower value that the list is chosen to be the one to discard to solve circularity
            return true;
        }

        #endregion Private Methods
    };
}
