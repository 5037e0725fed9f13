using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    /// <summary>
    /// Command echoes which strings operation produced the results.
    /// </summary>
    public class Strings2TaskResponse
    {
        public IEnumerable<string> Strings { get; set; }

        public Strings2TasksEnum Command { get; set; }
    }
}
