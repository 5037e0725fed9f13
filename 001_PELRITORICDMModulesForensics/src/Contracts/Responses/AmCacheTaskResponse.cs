/*
 * Response wrapping FileEntry results, null until a producer assigns them.
 */
using System.Collections.Generic;
using PELRITOR.Cache.Classes;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class AmCacheTaskResponse
    {
        public IEnumerable<FileEntry> Results { get; set; }
    }
}
