/*
 * Response carrying TimelineSession entries as a List, null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class SessionManagerTaskResponse
    {
        public List<TimelineSession> SessionsData { get; set; }
    }
}
