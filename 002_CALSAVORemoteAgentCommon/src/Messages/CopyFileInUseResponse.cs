/*
 * Response reporting a copy outcome through Status, beside the inherited error flag.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class CopyFileInUseResponse : ResponseBase
    {
        public CopyFileInUseResponse()
        {
        }

        public bool Status { get; set; }
    }
}
