using System.Collections.Generic;
using System.IO;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Models;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// The PowerShell console history (PSReadLine) of each user profile in the Users folder beside
    /// the Windows directory that has one.
    /// </summary>
    public class PSShellCommand : ICommand
    {
        private const string HISTORY_RELATIVE_PATH = @"AppData\Roaming\Microsoft\Windows\PowerShell\PSReadLine\ConsoleHost_history.txt";

        private readonly EnvironmentManager m_env;

        public PSShellCommand(EnvironmentManager env)
        {
            m_env = env;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            string usersDir = Path.Combine(Path.GetDirectoryName(m_env.EndPointWindowsDirFullPath), "Users");
            var results = new List<ShellInfo>();
            foreach (string profileDir in Directory.GetDirectories(usersDir))
            {
                string historyFile = Path.Combine(profileDir, HISTORY_RELATIVE_PATH);
                if (File.Exists(historyFile))
                {
                    results.Add(new ShellInfo { UserName = Path.GetFileName(profileDir), HistoryFilePath = historyFile, Commands = File.ReadAllLines(historyFile) });
                }
            }
            return new PSShellResponse { Results = results };
        }

        public void Dispose()
        {
        }
    }
}
