/*
 * A response listing TimelineSession entries: id, station name, connect state and user.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class SessionResponse : ResponseBase
    {
        public List<TimelineSession> SessionsData { get; set; }
    }
}
