/*
 * Request carrying local file paths. The constructor sets Command to GetRemoteFilesInfo, so a new
 * request needs only its paths.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class FileInfoRequest : MessageBase
    {
        public FileInfoRequest()
        {
            Command = FileInfoCommandsEnum.GetRemoteFilesInfo;
        }

        public FileInfoCommandsEnum Command { get; set; }

        public IEnumerable<string> LocalFilesPaths { get; set; }
    }
}
