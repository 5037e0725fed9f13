/*
 * Root of all messages, holding a request id and a type name. SetTypeName fills the type name with
 * the runtime type's full name, for example CALSAVO.RemoteAgent.Common.Messages.PSRequest.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class MessageBase
    {
        public string TypeName { get; set; }

        public long RequestID { get; set; }

        public void SetTypeName()
        {
            TypeName = GetType().FullName;
        }
    }
}
