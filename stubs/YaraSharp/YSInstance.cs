// Stand-in for YaraSharp (the .NET wrapper of libyara), which is not served here: the scan side.
// Only what YaraCompiler calls. Debian's libyara scans the process (yr_rules_scan_proc), through the
// shim stubs/native/yarashim, which hands back each matching rule with its meta and matched bytes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace YaraSharp
{
    public class YSInstance
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void ItemFunc(int kind, string name, string text, long number, IntPtr data, int length);

        [DllImport(YSCompiler.Shim)] static extern int yarashim_scan_proc(IntPtr rules, int pid, int timeout, ItemFunc item);

        // The shim's item kinds (libyara's META_TYPE_* for the meta) and libyara's ERROR_SCAN_TIMEOUT.
        const int ITEM_RULE = 0, META_TYPE_STRING = 2, META_TYPE_BOOLEAN = 3, ITEM_MATCH = 4;
        const int ERROR_SCAN_TIMEOUT = 26;

        /// <summary>
        /// Throws when the process cannot be scanned, and a TimeoutException after timeout seconds (0: none).
        /// The rules keep the external variables' values that their compiler was given.
        /// </summary>
        public List<YSMatches> ScanProcess(int pid, YSRules rules, Dictionary<string, object> externalVariables, int timeout)
        {
            if (rules.Handle == IntPtr.Zero)
                throw new ObjectDisposedException("rules");
            var found = new List<YSMatches>();
            ItemFunc item = (kind, name, text, number, data, length) =>
            {
                if (kind == ITEM_RULE)
                {
                    found.Add(new YSMatches { Rule = new YSRule { Identifier = name }, Matches = new Dictionary<string, List<YSMatch>>() });
                    return;
                }
                YSMatches last = found[found.Count - 1];
                if (kind == ITEM_MATCH)
                {
                    var bytes = new byte[length];
                    Marshal.Copy(data, bytes, 0, length);
                    if (!last.Matches.ContainsKey(name))
                        last.Matches[name] = new List<YSMatch>();
                    last.Matches[name].Add(new YSMatch { Data = bytes });
                }
                else
                {
                    last.Rule.Meta[name] = kind == META_TYPE_STRING ? text : kind == META_TYPE_BOOLEAN ? (object)(number != 0) : number;
                }
            };
            int error = yarashim_scan_proc(rules.Handle, pid, timeout, item);
            GC.KeepAlive(item);
            if (error == ERROR_SCAN_TIMEOUT)
                throw new TimeoutException(string.Format("scan of process {0} went over {1} seconds", pid, timeout));
            if (error != 0)
                throw new InvalidOperationException(string.Format("libyara error {0} scanning process {1}", error, pid));
            return found;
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
