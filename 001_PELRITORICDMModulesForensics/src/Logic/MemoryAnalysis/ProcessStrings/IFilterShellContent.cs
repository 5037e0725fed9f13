/*
 * Filters an array of shell content lines into a new list.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public interface IFilterShellContent
    {
        List<string> GetContentFiltered(string[] shellContent);
    }
}
