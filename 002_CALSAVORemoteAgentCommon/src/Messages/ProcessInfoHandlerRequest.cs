/*
 * Request naming one process by PID as a string. Command defaults to FillInfo, and a flag asks for
 * full package name gathering.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcessInfoHandlerRequest : MessageBase
    {
        public ProcessInfoHandlerRequest()
        {
            Command = ProcessInfoHandlerCommandsEnum.FillInfo;
        }

        public ProcessInfoHandlerCommandsEnum Command { get; set; }

        public string PID { get; set; }

        public bool FullPackageNameGatherSupport { get; set; }
    }
}
