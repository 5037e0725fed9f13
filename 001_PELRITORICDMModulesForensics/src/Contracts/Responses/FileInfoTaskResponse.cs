/*
 * Response holding TaskRemoteFileInfo entries; each entry pairs a full file name with an IsExe
 * flag that defaults to false.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class FileInfoTaskResponse
    {
        public IEnumerable<TaskRemoteFileInfo> RemoteFileInfos { get; set; }
    }

    public class TaskRemoteFileInfo
    {
        public bool IsExe { get; set; }

        public string FullName { get; set; }
    }
}
