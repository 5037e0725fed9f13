/*
 * Data record for one process: its path, name, id as text, start time, session id and file details
 * such as company, description, version and product.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcessInfo
    {
        public string Path { get; set; }

        public string Company { get; set; }

        public DateTime StartTime { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public string FileVersion { get; set; }

        public string Product { get; set; }

        public int SessionID { get; set; }
    }
}
