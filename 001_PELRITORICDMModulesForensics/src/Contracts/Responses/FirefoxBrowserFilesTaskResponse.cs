/*
 * Response wrapping BrowserHistoryFileInfo entries in BrowserFiles, which stays null until
 * assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class FirefoxBrowserFilesTaskResponse
    {
        public IEnumerable<BrowserHistoryFileInfo> BrowserFiles { get; set; }
    }
}
