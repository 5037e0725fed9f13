/*
 * Response wrapping MemoryAnalysisProcessEntity items in ProcessesInfo, which stays null until
 * assigned.
 */
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class MemoryAnalysisTaskResponse
    {
        public IEnumerable<MemoryAnalysisProcessEntity> ProcessesInfo { get; set; }
    }
}
