/*
 * Response carrying ticket and session lists. The constructor creates both empty, so consumers can
 * add to them or enumerate them without null checks.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class KerberosResponse : ResponseBase
    {
        public List<KerberosData> Tickets { get; set; }

        public List<SessionData> Sessions { get; set; }        

        public KerberosResponse() : base()
        {
            Tickets = new List<KerberosData>();
            Sessions = new List<SessionData>();
        }
    } 
}
