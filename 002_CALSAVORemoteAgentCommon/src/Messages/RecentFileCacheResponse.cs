/*
 * A response whose only added data is the Results sequence of strings.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class RecentFileCacheResponse : ResponseBase
    {
        public IEnumerable<string> Results { get; set; }
    }
}
