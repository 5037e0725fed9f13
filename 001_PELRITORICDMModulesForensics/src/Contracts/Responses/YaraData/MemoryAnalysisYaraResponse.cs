/*
 * Result of one match request: Success defaults to false and Matches stays null unless set.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData
{
    public class MemoryAnalysisYaraResponse
    {
        public IEnumerable<string> Matches { get; set; }

        public bool Success { get; set; }
    }
}
