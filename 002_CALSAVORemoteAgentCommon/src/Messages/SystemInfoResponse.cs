/*
 * A response whose only added data is a list of DosDevice entries.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class SystemInfoResponse : ResponseBase
    {
        public List<DosDevice> DosDevices { get; set; }
    }
}
