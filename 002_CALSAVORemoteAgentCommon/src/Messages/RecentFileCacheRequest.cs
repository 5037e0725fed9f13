/*
 * Carries no fields beyond MessageBase; the message type alone is the request.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class RecentFileCacheRequest : MessageBase
    {
    }
}
