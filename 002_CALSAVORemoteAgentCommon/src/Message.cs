using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common
{
    /// <summary>
    /// One WMI result record: its property values by name.
    /// </summary>
    public class Message
    {
        public Message()
        {
            properties = new Dictionary<string, object>();
        }

        public Dictionary<string, object> properties { get; set; }
    }
}
