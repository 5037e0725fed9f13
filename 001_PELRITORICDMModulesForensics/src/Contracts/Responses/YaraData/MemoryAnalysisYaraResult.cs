/*
 * Groups analysis strings, behaviour strings, MemoryAnalysisYaraDbResult entries and shell
 * content; nothing is initialized, so each sequence is null until assigned.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData
{
    public class MemoryAnalysisYaraResult
    {
        public IEnumerable<string> Analysis { get; set; }

        public IEnumerable<string> Behaviour { get; set; }

        public IEnumerable<MemoryAnalysisYaraDbResult> AnalysisResults { get; set; }

        public IEnumerable<string> ShellContent { get; set; }
    }
}
