/*
 * Request holding only a command; the constructor presets it to GetProcessInfo, so a new instance
 * needs no further setup.
 */
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class ProcessManagerTaskRequest
    {
        public ProcessManagerTaskRequest()
        {
            Command = ProcessManagerCommandsEnum.GetProcessInfo;
        }

        public ProcessManagerCommandsEnum Command { get; set; }
    }
}
