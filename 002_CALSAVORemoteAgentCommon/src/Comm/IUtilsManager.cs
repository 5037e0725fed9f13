using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// Shared services handed to the module tasks.
    /// </summary>
    public interface IUtilsManager
    {
        EnvironmentManager EnvManager { get; }
    }
}
