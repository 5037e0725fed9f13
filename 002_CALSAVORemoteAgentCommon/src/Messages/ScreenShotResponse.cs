/*
 * A response listing SessionData entries, each a session id with image bytes and format.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ScreenShotResponse : ResponseBase
    {
        public List<SessionData> SessionsData { get; set; }
    }
}
