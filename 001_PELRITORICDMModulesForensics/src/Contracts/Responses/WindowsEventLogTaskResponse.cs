/*
 * Response holding event records and a Command; the constructor presets Command to GetEventsByIDs,
 * the same default the request uses, while Events stays null.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class WindowsEventLogTaskResponse
    {
        public WindowsEventLogTaskResponse()
        {
            Command = WindowsEventLogCommandsEnum.GetEventsByIDs;
        }

        public WindowsEventLogCommandsEnum Command { get; set; }

        public IEnumerable<RemoteWindowsEvent> Events { get; set; }
    }
}
