using System.Collections.Generic;
using System.Text;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// Finds the printable ASCII and UTF-16 (little endian) runs in a process's memory.
    /// </summary>
    public static class Strings2Helper
    {
        public const int MinLength = 4;

        public static Strings2Response GetStringsFromProcess(MemoryAnalysisManaged memoryAnalysisManaged, Strings2Request request)
        {
            var strings = new List<string>();
            foreach (byte[] region in memoryAnalysisManaged.ReadMemoryRegions(request.ProcessID))
            {
                AddRuns(region, 1, strings);
                AddRuns(region, 2, strings);
            }
            return new Strings2Response { Command = request.Command, Strings = strings };
        }

        /// <summary>
        /// Adds the runs of at least MinLength printable characters, a character being one byte
        /// (width 1) or a byte followed by a zero byte (width 2).
        /// </summary>
        private static void AddRuns(byte[] data, int width, List<string> strings)
        {
            var run = new StringBuilder();
            for (int i = 0; i + width <= data.Length; i += width)
            {
                if (data[i] >= 0x20 && data[i] < 0x7f && (width == 1 || data[i + 1] == 0))
                {
                    run.Append((char)data[i]);
                    continue;
                }
                if (run.Length >= MinLength)
                {
                    strings.Add(run.ToString());
                }
                run.Clear();
            }
            if (run.Length >= MinLength)
            {
                strings.Add(run.ToString());
            }
        }
    }
}
