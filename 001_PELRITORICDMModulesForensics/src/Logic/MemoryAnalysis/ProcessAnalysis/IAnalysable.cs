/*
 * Exposes a process's name, path, working set and loaded modules as read-only. Rank level,
 * matching process kinds, analysis module, and creator or child PID are settable so analysis can
 * fill them in.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    public interface IAnalysable
    {
        string ProcessName { get; }
        string ExecutablePath { get; }
        string WorkingSetSize { get; }
        HashSet<string> LoadedModules { get; }

        AnalysisRankLevel RankLevel { get; set; }
        HashSet<AnalysisProcessName> AnalysisMatchingProcessesNames { get; set; }

        string AnalysisModule { get; set; }

        string CreatorOrChildPID { get; set; }
        bool IsCreator { get; set; }
    }
}
