/*
 * Returns the lines unchanged as a list; unlike the other filters, null input makes ToList throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public class FilterShellContentDisabled : IFilterShellContent
    {
        public List<string> GetContentFiltered(string[] shellContent)
        {
            return shellContent.ToList();
        }
    }
}
