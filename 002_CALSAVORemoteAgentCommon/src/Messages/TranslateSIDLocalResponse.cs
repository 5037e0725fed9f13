/*
 * Response carrying a single account name string in SamAccount.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class TranslateSIDLocalResponse : ResponseBase
    {
        public string SamAccount { get; set; }
    }
}
