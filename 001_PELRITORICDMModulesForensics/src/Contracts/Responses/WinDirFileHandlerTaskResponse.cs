/*
 * Response reporting IsFileExists, false by default, plus a FileVersionInfoWrapper that stays null
 * unless set.
 */
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class WinDirFileHandlerTaskResponse
    {
        public bool IsFileExists { get; set; }

        public FileVersionInfoWrapper FileVersionInfo { get; set; }
    }
}
