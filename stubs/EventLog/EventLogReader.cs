// Stand-in for the event log reader (System.Diagnostics.Eventing.Reader), which Mono lacks; compiled
// into the part that uses it when not built on Windows. A log's events are the <Event> elements of
// the XML files in the folder LOGNAME under the EventLogPath setting; a query's EventID list and
// TimeCreated[@SystemTime>='...'] bound are applied.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using StandIns;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogSession
    {
    }

    public class EventLogQuery
    {
        /// <summary>
        /// pathType is ignored here, unlike the real class, which reads an .evtx file for FilePath;
        /// Path is always taken as a folder name under EventLogPath.
        /// </summary>
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; private set; }

        internal string Query { get; private set; }

        public EventLogSession Session { get; set; }
    }

    public class EventProperty
    {
        internal EventProperty(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class EventRecord : IDisposable
    {
        public int Id { get; internal set; }

        public DateTime? TimeCreated { get; internal set; }

        public IList<EventProperty> Properties { get; internal set; }

        /// <summary>The record holds no handle here: nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> m_events = new Queue<EventRecord>();

        public EventLogReader(EventLogQuery eventQuery)
        {
            // Only the EventID=n terms and one SystemTime>= bound are honoured, and any other
            // XPath condition is ignored; all matches are loaded here at once rather than read as
            // they are asked for, as the real reader does.
            string[] ids = Regex.Matches(eventQuery.Query, @"EventID=(\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Match bound = Regex.Match(eventQuery.Query, @"@SystemTime>='([^']+)'");
            DateTime from = bound.Success ? ParseUtc(bound.Groups[1].Value) : DateTime.MinValue;
            string folder = Path.Combine(StandInSettings.GetPath("EventLogPath"), eventQuery.Path);
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                foreach (XElement e in XDocument.Load(file).Descendants().Where(x => x.Name.LocalName == "Event"))
                {
                    XElement system = e.Elements().First(x => x.Name.LocalName == "System");
                    string id = system.Elements().First(x => x.Name.LocalName == "EventID").Value.Trim();
                    DateTime created = ParseUtc(system.Elements().First(x => x.Name.LocalName == "TimeCreated").Attribute("SystemTime").Value);
                    if ((ids.Length == 0 || ids.Contains(id)) && created >= from)
                    {
                        m_events.Enqueue(new EventRecord
                        {
                            Id = int.Parse(id),
                            TimeCreated = created.ToLocalTime(),
                            Properties = e.Elements().Where(x => x.Name.LocalName == "EventData").Elements()
                                .Select(d => new EventProperty(d.Value)).ToList()
                        });
                    }
                }
            }
        }

        private static DateTime ParseUtc(string systemTime)
        {
            return DateTime.Parse(systemTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>The next matching event, or null when there are no more.</summary>
        public EventRecord ReadEvent()
        {
            return m_events.Count > 0 ? m_events.Dequeue() : null;
        }

        public void Dispose()
        {
        }
    }
}
