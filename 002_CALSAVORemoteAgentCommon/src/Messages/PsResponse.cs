/*
 * Response carrying a single result string.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class PsResponse : ResponseBase
    {
        public string Result { get; set; }

        public PsResponse() : base()
        {
        }
    }
}
