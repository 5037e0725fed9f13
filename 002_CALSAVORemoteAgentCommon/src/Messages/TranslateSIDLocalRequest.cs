/*
 * Request carrying one security identifier in string form.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class TranslateSIDLocalRequest : MessageBase
    {
        public string SecurityIdentifier { get; set; }
    }
}
