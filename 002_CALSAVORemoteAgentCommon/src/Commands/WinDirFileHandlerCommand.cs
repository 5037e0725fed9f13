using System.Diagnostics;
using System.IO;
using CALSAVO.RemoteAgent.Common.Comm;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Tells whether a file under the Windows directory exists, and its version fields when it does.
    /// </summary>
    public class WinDirFileHandlerCommand : ICommand
    {
        private readonly IUtilsManager m_utilsManager;

        public WinDirFileHandlerCommand(IUtilsManager utilsManager)
        {
            m_utilsManager = utilsManager;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            var req = (WinDirFileHandlerRequest)msg;
            string fullPath = Path.Combine(m_utilsManager.EnvManager.EndPointWindowsDirFullPath, req.RelativePath);
            var res = new WinDirFileHandlerResponse { IsFileExists = File.Exists(fullPath) };
            if (res.IsFileExists)
            {
                res.FileVersionInfo = new FileVersionInfoWrapper(FileVersionInfo.GetVersionInfo(fullPath));
            }
            return res;
        }

        public void Dispose()
        {
        }
    }
}
