/*
 * Describes a WMI query as a namespace, a field list and a From source, plus a SelectAll flag. The
 * three-argument constructor leaves SelectAll false, so that flag must be set separately.
 */
using System.Collections.Generic;

using CALSAVO.RemoteAgent.Common.Messages;


namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class WmiTaskRequest
    {
        public WmiTaskRequest()
        {
        }

        public WmiTaskRequest(string nms, IEnumerable<WmiFieldInfo> fields, string from)
        {
            this.Namespace = nms;
            this.Fields = fields;
            this.From = from;
        }

        public bool SelectAll { get; set; }

        public string Namespace { get; set; }

        public IEnumerable<WmiFieldInfo> Fields { get; set; }

        public string From { get; set; }

    }
}
