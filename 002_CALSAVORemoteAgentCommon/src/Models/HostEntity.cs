namespace CALSAVO.RemoteAgent.Common.Models
{
    /// <summary>
    /// An entry of the hosts file; no job fills it yet.
    /// </summary>
    public class HostEntity
    {
    }
}
