/*
 * Response wrapping plain string results, null until assigned.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class RecentFileCacheTaskResponse
    {
        public IEnumerable<string> Results { get; set; }
    }
}
