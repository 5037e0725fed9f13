/*
 * Rank levels: Level1 to Level4 are 1 to 4, Conhost is 100, WScript 101, and NoLevel 999.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    public enum AnalysisRankLevel
    {
        Level1 = 1,
        Level2,
        Level3,
        Level4,
        Conhost = 100,
        WScript,
        NoLevel = 999
    }
}
