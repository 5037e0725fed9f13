using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    public class UtilsManager : IUtilsManager
    {
        public UtilsManager(EnvironmentManager envManager)
        {
            EnvManager = envManager;
        }

        public EnvironmentManager EnvManager { get; private set; }
    }
}
