using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Models
{
    /// <summary>
    /// A scheduled task: its name, folder, state, the command lines of its Exec actions and the
    /// kinds of its triggers.
    /// </summary>
    public class TaskServiceEntity
    {
        public string Name { get; set; }

        public string FolderPath { get; set; }

        public bool Enabled { get; set; }

        public List<string> Actions { get; set; }

        public List<string> Triggers { get; set; }
    }
}
