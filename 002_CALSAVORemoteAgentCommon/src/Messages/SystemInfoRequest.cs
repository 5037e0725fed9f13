/*
 * A request whose Command picks the query; QueryDosDevice is its only real value.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class SystemInfoRequest : MessageBase
    {
        public SystemInfoCommandsEnum Command { get; set; }
    }
}
