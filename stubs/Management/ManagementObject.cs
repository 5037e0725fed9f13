// Stand-in for WMI (System.Management) as the agent calls it: a WQL "SELECT fields FROM class"
// over root\cimv2. Win32_Process is answered from /proc; every other class from the JSON file
// CLASS.json (an array of instances) in the folder of the WmiDataPath setting.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored and Connect does nothing, so no scope can fail to connect, unlike
        /// WMI.
        /// </summary>
        public ManagementScope(string path)
        {
        }

        public void Connect()
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public class ManagementObject : IDisposable
    {
        private Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject()
        {
        }

        internal ManagementObject(Dictionary<string, object> properties)
        {
            m_properties = properties;
        }

        public ManagementPath Path { get; set; }

        /// <summary>Throws, as WMI does, for a property the object does not have.</summary>
        public object this[string propertyName]
        {
            get
            {
                if (!m_properties.ContainsKey(propertyName))
                {
                    // WMI's own indexer throws ManagementException for an unknown property; this
                    // one throws ArgumentException, so a catch for ManagementException misses it.
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return m_properties[propertyName];
            }
        }

        /// <summary>Loads the instance that Path names: CLASS.Key="value"[,Key2="value2"], after an optional "\\host\namespace:".</summary>
        public void Get()
        {
            string relPath = Path.Path.Substring(Path.Path.IndexOf(':') + 1);
            int dot = relPath.IndexOf('.');
            var keys = Regex.Matches(relPath.Substring(dot + 1), "(\\w+)=\"?((?:[^\"\\\\]|\\\\.)*)\"?")
                .Cast<Match>().ToDictionary(k => k.Groups[1].Value, k => Regex.Unescape(k.Groups[2].Value));
            // A path that matches no instance makes First throw InvalidOperationException, where
            // WMI's Get throws ManagementException; key values compare as text, ignoring case.
            m_properties = WmiData.Instances(relPath.Substring(0, dot))
                .First(i => keys.All(k => i.ContainsKey(k.Key) && string.Equals(Convert.ToString(i[k.Key]), k.Value, StringComparison.OrdinalIgnoreCase)));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery m_query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_query = query;
        }

        /// <summary>Each instance of the FROM class, holding only the selected properties (all for "*").</summary>
        public ManagementObjectCollection Get()
        {
            // Only a bare SELECT ... FROM class is accepted; a WHERE clause, which WMI supports,
            // fails this pattern and throws ArgumentException.
            Match wql = Regex.Match(m_query.QueryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!wql.Success)
            {
                throw new ArgumentException("Invalid query: " + m_query.QueryString);
            }
            string[] fields = wql.Groups[1].Value.Split(',').Select(f => f.Trim()).ToArray();
            var objects = new List<ManagementObject>();
            foreach (Dictionary<string, object> instance in WmiData.Instances(wql.Groups[2].Value))
            {
                var selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var property in instance)
                {
                    if (fields.Contains("*") || fields.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        selected[property.Key] = property.Value;
                    }
                }
                objects.Add(new ManagementObject(selected));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    internal static class WmiData
    {
        public const string DataPathKey = "WmiDataPath";

        /// <summary>The instances of a class, each as its property values by name.</summary>
        public static List<Dictionary<string, object>> Instances(string className)
        {
            if (className.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                return Processes();
            }
            string folder = StandInSettings.GetPath(DataPathKey);
            string file = folder == null || !Directory.Exists(folder) ? null : Directory.GetFiles(folder, "*.json")
                .FirstOrDefault(f => System.IO.Path.GetFileNameWithoutExtension(f).Equals(className, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                // An unknown class throws ArgumentException here rather than WMI's
                // ManagementException.
                throw new ArgumentException("Invalid class: " + className);
            }
            using (var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None })
            {
                // Numbers come back as long or double, not the CIM types WMI gives, so a uint32
                // property is a long here.
                return JArray.Load(reader).Cast<JObject>().Select(o => o.Properties().ToDictionary(p => p.Name,
                    p => p.Value is JValue ? ((JValue)p.Value).Value : (object)p.Value.ToString(), StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>Win32_Process from /proc: one instance per process that can still be read.</summary>
        private static List<Dictionary<string, object>> Processes()
        {
            long bootTime = long.Parse(File.ReadAllLines("/proc/stat").First(l => l.StartsWith("btime ")).Substring(6));
            var processes = new List<Dictionary<string, object>>();
            foreach (string dir in Directory.GetDirectories("/proc").Where(d => System.IO.Path.GetFileName(d).All(char.IsDigit)))
            {
                try
                {
                    string stat = File.ReadAllText(dir + "/stat");
                    // Fields after "(comm)": state ppid ... starttime is the 20th (clock ticks of 1/100 s since boot).
                    string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    string rss = File.ReadAllLines(dir + "/status").FirstOrDefault(l => l.StartsWith("VmRSS:"));
                    string commandLine = File.ReadAllText(dir + "/cmdline").TrimEnd('\0').Replace('\0', ' ');
                    var exe = new byte[4096];
                    int exeLength = readlink(dir + "/exe", exe, exe.Length);
                    DateTime created = DateTimeOffset.FromUnixTimeMilliseconds(bootTime * 1000 + long.Parse(fields[19]) * 10).LocalDateTime;
                    TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(created);
                    processes.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "ProcessId", uint.Parse(System.IO.Path.GetFileName(dir)) },
                        { "ParentProcessId", uint.Parse(fields[1]) },
                        { "Name", stat.Substring(stat.IndexOf('(') + 1, stat.LastIndexOf(')') - stat.IndexOf('(') - 1) },
                        { "ExecutablePath", exeLength > 0 ? Encoding.UTF8.GetString(exe, 0, exeLength) : null },
                        { "CommandLine", commandLine.Length > 0 ? commandLine : null },
                        { "WorkingSetSize", rss == null ? 0UL : ulong.Parse(rss.Substring(6).Trim().Split(' ')[0]) * 1024 },
                        { "CreationDate", created.ToString("yyyyMMddHHmmss.ffffff") + (offset < TimeSpan.Zero ? "-" : "+") + ((int)Math.Abs(offset.TotalMinutes)).ToString("000") }
                    });
                }
                catch (Exception)
                {
                    // The process ended while it was read.
                }
            }
            return processes;
        }
    }
}
