/*
 * Handles the Windows event log task. ParseMessage deserializes a WindowsEventLogTaskRequest,
 * rejects a Command that WindowsEventLogCommandsEnum does not name, and forwards Command, EventIDs
 * and FromTime. CreateCommand returns a new WindowsEventLogCommand. ParseResponse checks the
 * returned Command against the same enum, then serializes it with Events in a
 * WindowsEventLogTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class WindowsEventLogModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            WindowsEventLogTaskRequest moduleRequest = json.ToObject<WindowsEventLogTaskRequest>();

            // Only Command is validated; EventIDs and FromTime are copied as deserialized. A
            // filter missing from the JSON therefore reaches the request at its default value.
            if (!Enum.IsDefined(typeof(WindowsEventLogCommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            WindowsEventLogRequest request = new WindowsEventLogRequest()
            {
                Command = moduleRequest.Command,
                EventIDs = moduleRequest.EventIDs,
                FromTime = moduleRequest.FromTime
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Throws InvalidCastException for any response that is not a WindowsEventLogResponse.
            WindowsEventLogResponse responseObj = (WindowsEventLogResponse)commandResponse;

            // A Command outside the enum in the response throws before any JSON is built.
            if (!Enum.IsDefined(typeof(WindowsEventLogCommandsEnum), (int)responseObj.Command))
            {
                throw new ArgumentOutOfRangeException("responseObj.Command", String.Format("the value of {0} is not define in the response)", responseObj.Command));
            }

            WindowsEventLogTaskResponse moduleResponse = new WindowsEventLogTaskResponse()
            {
                Command = responseObj.Command,
                Events = responseObj.Events
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new WindowsEventLogCommand();
        }
    }
}
