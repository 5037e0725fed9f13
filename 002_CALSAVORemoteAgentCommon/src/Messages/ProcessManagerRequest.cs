/*
 * Request whose only field is Command, which the constructor sets to GetProcessInfo.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcessManagerRequest : MessageBase
    {
        public ProcessManagerRequest()
        {
            Command = ProcessManagerCommandsEnum.GetProcessInfo;
        }

        public ProcessManagerCommandsEnum Command { get;  set; }
    }
}
