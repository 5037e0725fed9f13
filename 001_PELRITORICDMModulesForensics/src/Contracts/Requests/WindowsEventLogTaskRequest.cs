/*
 * Request for event records: a Command preset to GetEventsByIDs, event IDs given as strings, and a
 * FromTime that is DateTime.MinValue if left unset.
 */
using System;
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class WindowsEventLogTaskRequest
    {
        public WindowsEventLogTaskRequest()
        {
            Command = WindowsEventLogCommandsEnum.GetEventsByIDs;
        }

        public WindowsEventLogCommandsEnum Command { get; set; }

        public IEnumerable<string> EventIDs { get; set; }

        public DateTime FromTime { get; set; }
    }
}
