using System;
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis
{
    /// <summary>
    /// Compares process names for the risk lists without regard to case.
    /// </summary>
    public class RankProcessComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
