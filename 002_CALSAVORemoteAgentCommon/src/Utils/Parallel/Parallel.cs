using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALSAVO.RemoteAgent.Common.Utils.Parallel
{
    /// <summary>
    /// The BCL's Parallel with the degree of parallelism given as a number.
    /// </summary>
    public static class Parallel
    {
        public static void ForEach<T>(IEnumerable<T> source, Action<T> body, int maxDegreeOfParallelism)
        {
            System.Threading.Tasks.Parallel.ForEach(source, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, body);
        }

        public static void Invoke(params Action[] actions)
        {
            System.Threading.Tasks.Parallel.Invoke(actions);
        }
    }
}
