/*
 * A response telling whether the file exists and, through a wrapper, its version information.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WinDirFileHandlerResponse : ResponseBase
    {
        public bool IsFileExists { get; set; }

        public FileVersionInfoWrapper FileVersionInfo { get; set; }
    }
}
