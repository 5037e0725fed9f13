/*
 * Response wrapping a sequence of AdvancedFileInfo results; Results is null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Utils.Autorun;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class AdvancedAutoRunFilesExeCheckTaskResponse
    {
        public IEnumerable<AdvancedFileInfo> Results { get; set; }
    }
}
