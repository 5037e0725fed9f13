/*
 * Response wrapping ProcessInfo entries in Processes, null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class ProcessManagerTaskResponse
    {
        public IEnumerable<ProcessInfo> Processes { get; set; }
    }
}
