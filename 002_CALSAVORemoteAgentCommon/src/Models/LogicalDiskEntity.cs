namespace CALSAVO.RemoteAgent.Common.Models
{
    /// <summary>
    /// A path that WMI names: a logical disk's device ID or a user profile's local path.
    /// </summary>
    public class LogicalDiskEntity
    {
        public LogicalDiskEntity(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
