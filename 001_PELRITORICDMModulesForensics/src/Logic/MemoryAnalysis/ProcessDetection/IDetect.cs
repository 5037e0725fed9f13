/*
 * A detector reports a fixed rank level and process kind, and computes a rank level for a given
 * analysable process.
 */
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessDetection
{
    public interface IDetect
    {
        AnalysisRankLevel RankLevel { get; }
        AnalysisRankLevel GetRankLevel(IAnalysable toAnalyse);

        AnalysisProcessName AnalysisProcessName { get; }
    }
}
