/*
 * Response listing DosDevice entries; the constructor creates an empty List, so callers can Add
 * without a null check.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class SystemInfoTaskResponse
    {
        public SystemInfoTaskResponse()
        {
            DosDevices = new List<DosDevice>();
        }

        public List<DosDevice> DosDevices { get; set; }
    }
}
