/*
 * Response holding ticket and session lists; the constructor creates both as empty lists, so
 * callers can Add to them directly without a null check.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class KerberosManagerTaskResponse
    {
        public List<KerberosData> Tickets { get; set; }
        public List<SessionData> Sessions { get; set; }

        public KerberosManagerTaskResponse()
        {
            Tickets = new List<KerberosData>();
            Sessions = new List<SessionData>();
        }
    }
}
