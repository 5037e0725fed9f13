/*
 * Lists process kinds for analysis: Default is 0, and the rest run 1 to 6 in order.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    public enum AnalysisProcessName
    {
        Default = 0,
        PowerShell,
        Mimikatz,
        RegSvr32,
        Python,
        MsHtml,
        DotNetRecon
    }
}
