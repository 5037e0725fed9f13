using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Utils.FilesInvestigation;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// The paths held in the Windows directory's RecentFileCache.bcf.
    /// </summary>
    public class RecentFileCacheCommand : ICommand
    {
        private readonly EnvironmentManager m_env;

        public RecentFileCacheCommand(EnvironmentManager env)
        {
            m_env = env;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            return new RecentFileCacheResponse { Results = new RecentFileCache(m_env).GetResults() };
        }

        public void Dispose()
        {
        }
    }
}
