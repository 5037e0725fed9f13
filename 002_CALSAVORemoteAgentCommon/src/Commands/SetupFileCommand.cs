using System;
using System.IO;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class SetupFileCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly EnvironmentManager m_env;

        public SetupFileCommand(EnvironmentManager env)
        {
            m_env = env;
        }

        /// <summary>
        /// Reads the setupapi device log under the Windows directory's INF folder; on failure the
        /// response is marked OnError with no lines.
        /// </summary>
        public ResponseBase Execute(MessageBase msg)
        {
            try
            {
                return new SetupFileResponse { AllFileLines = File.ReadAllLines(Path.Combine(m_env.EndPointWindowsDirFullPath, @"INF\setupapi.dev.log")) };
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::ExecuteSetupFileCommand");
                return new SetupFileResponse { OnError = true, AllFileLines = new string[0] };
            }
        }

        public void Dispose()
        {
        }
    }
}
