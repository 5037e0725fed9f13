/*
 * Request with no fields of its own; its type and the inherited request id are all it carries.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class KerberosRequest : MessageBase
    {
        public KerberosRequest()
        {
        }
    }
}
