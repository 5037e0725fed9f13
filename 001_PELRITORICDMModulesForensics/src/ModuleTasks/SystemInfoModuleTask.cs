/*
 * Handles the system-information task. ParseMessage deserializes a SystemInfoTaskRequest, rejects
 * a Command not named in SystemInfoCommandsEnum, and forwards only that Command in a
 * SystemInfoRequest. CreateCommand returns a new SystemInfoCommand. ParseResponse casts the result
 * to SystemInfoResponse and serializes its DosDevices in a SystemInfoTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class SystemInfoModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            SystemInfoTaskRequest moduleRequest = json.ToObject<SystemInfoTaskRequest>();

            // The integer value of Command must match a named member of the enum. An unmatched
            // value from the JSON throws ArgumentOutOfRangeException, and no request is built.
            if (!Enum.IsDefined(typeof(SystemInfoCommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            SystemInfoRequest request = new SystemInfoRequest()
            {
                Command = moduleRequest.Command
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Only DosDevices is carried into the JSON; a response that is not a
            // SystemInfoResponse throws InvalidCastException.
            SystemInfoResponse responseObj = (SystemInfoResponse)commandResponse;

            SystemInfoTaskResponse moduleResponse = new SystemInfoTaskResponse()
            {
                DosDevices = responseObj.DosDevices
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new SystemInfoCommand();
        }
    }
}
