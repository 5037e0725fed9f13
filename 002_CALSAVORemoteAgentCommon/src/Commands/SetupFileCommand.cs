using System.IO;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// The lines of the setupapi device log in the Windows directory's INF folder.
    /// </summary>
    public class SetupFileCommand : ICommand
    {
        private const string SETUP_API_LOG_RELATIVE_PATH = @"INF\setupapi.dev.log";

        private readonly EnvironmentManager m_env;

        public SetupFileCommand(EnvironmentManager env)
        {
            m_env = env;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            return new SetupFileResponse { AllFileLines = File.ReadAllLines(Path.Combine(m_env.EndPointWindowsDirFullPath, SETUP_API_LOG_RELATIVE_PATH)) };
        }

        public void Dispose()
        {
        }
    }
}
