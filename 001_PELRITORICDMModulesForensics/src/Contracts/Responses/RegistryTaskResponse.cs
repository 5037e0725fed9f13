/*
 * Response returning RegistryRequestInfo entries, the same type the registry request carries; null
 * until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class RegistryTaskResponse
    {
        public IEnumerable<RegistryRequestInfo> RegistryResponses { get; set; }
    }
}
