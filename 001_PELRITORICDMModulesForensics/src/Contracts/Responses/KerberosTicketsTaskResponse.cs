/*
 * Response pairing KerberosData tickets with LogonUserEntity records; neither gets a constructor
 * default, so both stay null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.PassTheHash;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class KerberosTicketsTaskResponse
    {
        public IEnumerable<KerberosData> Tickets { get; set; }
        public IEnumerable<LogonUserEntity> LogonUsers { get; set; }
    }
}
