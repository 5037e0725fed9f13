using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Models
{
    /// <summary>
    /// A user's PowerShell console history: the user, the history file and its command lines.
    /// </summary>
    public class ShellInfo
    {
        public string UserName { get; set; }

        public string HistoryFilePath { get; set; }

        public IEnumerable<string> Commands { get; set; }
    }
}
