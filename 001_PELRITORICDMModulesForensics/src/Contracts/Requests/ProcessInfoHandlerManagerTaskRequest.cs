/*
 * Request identifying a process by PID, held as a string, with a Command that the constructor
 * presets to FillInfo and a package-name flag that defaults to false.
 */
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class ProcessInfoHandlerManagerTaskRequest
    {
        public ProcessInfoHandlerManagerTaskRequest()
        {
            Command = ProcessInfoHandlerCommandsEnum.FillInfo;
        }

        public ProcessInfoHandlerCommandsEnum Command { get; set; }

        public string PID { get; set; }

        public bool FullPackageNameGatherSupport { get; set; }
    }
}
