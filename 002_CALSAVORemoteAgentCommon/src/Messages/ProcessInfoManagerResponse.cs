/*
 * Response for a per-process query, with loaded module names, the owner SID, package names and the
 * command kind in Command.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcessInfoManagerResponse : ResponseBase
    {
        public IEnumerable<string> LoadedModules { get; set; }

        public string OwnerSID { get; set; }

        public string PackageFullName { get; set; }

        public string PackageName { get; set; }

        public ProcessInfoHandlerCommandsEnum Command { get; set; }
    }
}
