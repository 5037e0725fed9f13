// Stand-in for YaraSharp (the .NET wrapper of libyara), which is not served here: the scan side.
// Only what YaraCompiler calls. A process's readable memory is read through /proc/PID/maps and
// /proc/PID/mem, and each rule's literal text strings are looked for in it; a rule whose strings
// are found comes back with its name, its meta and the matched bytes. Nothing else is evaluated.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace YaraSharp
{
    public class YSInstance
    {
        const int CHUNK = 1 << 20;

        /// <summary>Throws when the process cannot be read, and a TimeoutException after timeout seconds (0: none).</summary>
        public List<YSMatches> ScanProcess(int pid, YSRules rules, Dictionary<string, object> externalVariables, int timeout)
        {
            var found = rules.Rules.ToDictionary(r => r, r => new Dictionary<string, List<YSMatch>>());
            int overlap = Math.Max(0, rules.Rules.SelectMany(r => r.Strings).Select(s => s.Value.Length).DefaultIfEmpty(0).Max() - 1);
            Stopwatch watch = Stopwatch.StartNew();
            using (var mem = new FileStream("/proc/" + pid + "/mem", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            {
                foreach (string line in File.ReadAllLines("/proc/" + pid + "/maps"))
                {
                    string[] fields = line.Split(' ');
                    string[] range = fields[0].Split('-');
                    ulong start = ulong.Parse(range[0], NumberStyles.HexNumber), end = ulong.Parse(range[1], NumberStyles.HexNumber);
                    if (fields[1][0] != 'r' || end > long.MaxValue)
                        continue;
                    try
                    {
                        ScanRegion(mem, (long)start, (long)end, overlap, found);
                    }
                    catch (IOException)
                    {
                        // A region the kernel will not hand out (a guard page, a device mapping) is skipped.
                    }
                    if (timeout > 0 && watch.Elapsed.TotalSeconds > timeout)
                        throw new TimeoutException(string.Format("scan of process {0} went over {1} seconds", pid, timeout));
                }
            }
            return found.Where(f => f.Value.Count > 0).Select(f => new YSMatches { Rule = f.Key, Matches = f.Value }).ToList();
        }

        /// <summary>Reads the region in chunks, each searched together with the last bytes of the one before it.</summary>
        static void ScanRegion(FileStream mem, long start, long end, int overlap, Dictionary<YSRule, Dictionary<string, List<YSMatch>>> found)
        {
            var buffer = new byte[overlap + CHUNK];
            int kept = 0;
            for (long at = start; at < end;)
            {
                mem.Seek(at, SeekOrigin.Begin);
                int read = mem.Read(buffer, kept, (int)Math.Min(CHUNK, end - at));
                if (read <= 0)
                    return;
                int length = kept + read;
                foreach (var rule in found)
                {
                    foreach (var text in rule.Key.Strings.Where(s => s.Value.Length > 0))
                    {
                        // Only matches ending past the kept bytes are new; the others were found in the chunk before.
                        for (int i = IndexOf(buffer, length, text.Value, Math.Max(0, kept - text.Value.Length + 1)); i >= 0; i = IndexOf(buffer, length, text.Value, i + 1))
                        {
                            if (!rule.Value.ContainsKey(text.Key))
                                rule.Value[text.Key] = new List<YSMatch>();
                            rule.Value[text.Key].Add(new YSMatch { Data = (byte[])text.Value.Clone() });
                        }
                    }
                }
                at += read;
                kept = Math.Min(overlap, length);
                Buffer.BlockCopy(buffer, length - kept, buffer, 0, kept);
            }
        }

        static int IndexOf(byte[] buffer, int length, byte[] text, int from)
        {
            for (int i = from; i <= length - text.Length; i++)
            {
                i = Array.IndexOf(buffer, text[0], i, length - text.Length + 1 - i);
                if (i < 0)
                    return -1;
                int j = 1;
                while (j < text.Length && buffer[i + j] == text[j])
                    j++;
                if (j == text.Length)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>One matching rule and its matches, by string name.</summary>
    public class YSMatches
    {
        public YSRule Rule { get; internal set; }

        public Dictionary<string, List<YSMatch>> Matches { get; internal set; }
    }

    public class YSMatch
    {
        public byte[] Data { get; internal set; }
    }
}
