/*
 * Base of all responses, adding the OnError flag to the inherited request id and type name.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ResponseBase : MessageBase
    {
        public bool OnError { get; set; }
    }
}
