/*
 * Response listing RemoteFileInfo entries, each with a full name and an IsExe flag.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class FileInfoResponse : ResponseBase
    {
        public IEnumerable<RemoteFileInfo> RemoteFileInfos { get; set;}
    }

    public class RemoteFileInfo
    {
        public bool IsExe { get; set; }

        public string FullName { get; set; }
    }
}
