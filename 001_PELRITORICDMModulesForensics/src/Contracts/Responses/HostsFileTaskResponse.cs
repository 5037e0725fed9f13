/*
 * Response wrapping HostEntity results, null until a producer assigns them.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class HostsFileTaskResponse
    {
        public IEnumerable<HostEntity> Results { get; set; }
    }
}
