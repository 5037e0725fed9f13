namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// One MS-DOS device name (e.g. "C:") and the path it currently maps to.
    /// </summary>
    public class DosDevice
    {
        public string DeviceName { get; set; }

        public string TargetPath { get; set; }
    }
}
