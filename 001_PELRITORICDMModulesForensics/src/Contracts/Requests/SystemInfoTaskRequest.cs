/*
 * Request holding only a command, which the constructor presets to QueryDosDevice.
 */
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class SystemInfoTaskRequest
    {
        public SystemInfoTaskRequest()
        {
            Command = SystemInfoCommandsEnum.QueryDosDevice;
        }

        public SystemInfoCommandsEnum Command { get; set; }
    }
}
