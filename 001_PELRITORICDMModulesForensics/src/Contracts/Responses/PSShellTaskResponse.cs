/*
 * Response wrapping ShellInfo results, null until a producer assigns them.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class PSShellTaskResponse
    {
        public IEnumerable<ShellInfo> Results { get; set; }
    }
}
