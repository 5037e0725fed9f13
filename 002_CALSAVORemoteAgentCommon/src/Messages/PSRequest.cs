/*
 * Request carrying a script text and a flag saying whether that text is encoded.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class PSRequest : MessageBase
    {
        public string Script { get; set; }
        public bool IsEncoded { get; set; }
    }
}
