using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Models;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// The scheduled tasks, read from the task XML files that the Task Scheduler keeps under
    /// %SystemRoot%\System32\Tasks, one folder per task folder.
    /// </summary>
    public class WIN32TasksCommand : ICommand
    {
        private const string TASKS_PATH = @"%SystemRoot%\System32\Tasks";

        public ResponseBase Execute(MessageBase msg)
        {
            string tasksDir = Environment.ExpandEnvironmentVariables(TASKS_PATH);
            var tasks = new List<TaskServiceEntity>();
            foreach (string taskFile in Directory.GetFiles(tasksDir, "*", SearchOption.AllDirectories))
            {
                XElement task = XDocument.Load(taskFile).Root;
                XNamespace ns = task.Name.Namespace;
                string relativePath = taskFile.Substring(tasksDir.Length).Replace('/', '\\');
                XElement enabled = task.Elements(ns + "Settings").Elements(ns + "Enabled").FirstOrDefault();
                tasks.Add(new TaskServiceEntity
                {
                    Name = Path.GetFileName(taskFile),
                    FolderPath = "\\" + relativePath.Substring(0, relativePath.LastIndexOf('\\')).TrimStart('\\'),
                    Enabled = enabled == null || (bool)enabled,
                    Actions = task.Elements(ns + "Actions").Elements(ns + "Exec")
                        .Select(e => ((string)e.Element(ns + "Command") + " " + (string)e.Element(ns + "Arguments")).Trim()).ToList(),
                    Triggers = task.Elements(ns + "Triggers").Elements().Select(e => e.Name.LocalName).ToList()
                });
            }
            return new WIN32TasksResponse { ScheduleTasks = tasks };
        }

        public void Dispose()
        {
        }
    }
}
