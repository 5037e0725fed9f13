/*
 * Describes a WMI query as a namespace, a From target, a list of fields with optional child names,
 * and a SelectAll flag. GetMultiple builds one field entry per name.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WmiRequest : MessageBase
    {
        public WmiRequest()
        {
        }

        /// <summary>
        /// This constructor leaves SelectAll false.
        /// </summary>
        public WmiRequest(string nms, IEnumerable<WmiFieldInfo> fields, string from)
        {
            Namespace = nms;
            Fields = fields;
            From = from;
        }

        public bool SelectAll { get; set; }

        public string Namespace { get; set; }

        public IEnumerable<WmiFieldInfo> Fields { get; set; }

        public string From { get; set; }
    }

    public class WmiFieldInfo
    {
        public WmiFieldInfo()
        {
        }

        /// <summary>
        /// Children is a params array, so omitting it yields an empty array rather than null.
        /// </summary>
        public WmiFieldInfo(string name, params string[] children)
        {
            Name = name;
            Children = children;
        }

        public string Name { get; set; }

        public IEnumerable<string> Children { get; set; }

        public static IEnumerable<WmiFieldInfo> GetMultiple(params string[] fields)
        {
            List<WmiFieldInfo> retVal = new List<WmiFieldInfo>();

            // GetMultiple("Name", "ProcessId") yields two entries in argument order, each with an
            // empty Children array.
            foreach (string cur in fields)
            {
                retVal.Add(new WmiFieldInfo(cur));
            }

            return retVal;
        }
    }
}
