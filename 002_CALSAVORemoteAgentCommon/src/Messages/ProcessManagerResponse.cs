/*
 * Response carrying a sequence of ProcessInfo records.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcessManagerResponse : ResponseBase
    {
        public IEnumerable<ProcessInfo> Processes { get; set; }
    }
}
