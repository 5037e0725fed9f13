/*
 * Response carrying module names, an owner SID string, two package-name strings and a Command
 * value; nothing is initialized, so each member stays null or the enum default until set.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class ProcessInfoHandlerManagerTaskResponse
    {
        public IEnumerable<string> LoadedModules { get; set; }
        public string OwnerSID { get; set; }

        public string PackageFullName { get; set; }

        public string PackageName { get; set; }

        public ProcessInfoHandlerCommandsEnum Command { get; set; }
    }
}
