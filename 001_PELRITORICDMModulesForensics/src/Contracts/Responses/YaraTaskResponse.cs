using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    /// <summary>
    /// Success false means Matches should not be relied on.
    /// </summary>
    public class YaraTaskResponse
    {
        public IEnumerable<string> Matches { get; set; }

        public bool Success { get; set; }

        public YaraTasksEnum Command { get; set; }
    }
}
