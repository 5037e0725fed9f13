/*
 * Response wrapping PrefetchContract results, null until a producer assigns them.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Utils.Prefetch;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class PrefetchTaskResponse
    {
        public IEnumerable<PrefetchContract> Results { get; set; }
    }
}
