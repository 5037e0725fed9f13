/*
 * Returns strings read from memory for the given process ID.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public interface IStrings2Manager
    {
        string[] GetStringsFromMemory(int tempShellPID);
    }
}
