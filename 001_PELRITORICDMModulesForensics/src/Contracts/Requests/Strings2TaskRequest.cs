/*
 * Request holding a numeric ProcessID, which starts at 0, and a Command that the constructor
 * presets to GetStringsFromProcess.
 */
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class Strings2TaskRequest
    {
        public Strings2TaskRequest()
        {
            Command = Strings2CommandsEnum.GetStringsFromProcess;
        }

        public Strings2CommandsEnum Command { get; set; }

        public int ProcessID { get; set; }
    }
}
