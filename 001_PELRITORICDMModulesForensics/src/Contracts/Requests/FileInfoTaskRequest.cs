/*
 * Request listing local file paths with a command; the constructor defaults Command to
 * GetRemoteFilesInfo, and LocalFilesPaths stays null until a caller assigns it.
 */
using CALSAVO.RemoteAgent.Common.Messages;
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class FileInfoTaskRequest
    {
        public FileInfoTaskRequest()
        {
            Command = FileInfoCommandsEnum.GetRemoteFilesInfo;
        }

        public FileInfoCommandsEnum Command { get; set; }

        public IEnumerable<string> LocalFilesPaths { get; set; }
    }
}
