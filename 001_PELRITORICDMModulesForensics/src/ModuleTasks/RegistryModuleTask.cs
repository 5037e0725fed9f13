/*
 * Passes registry request and response collections between JSON and the command layer without
 * validation. ParseMessage moves RegistryRequests from the deserialized RegistryTaskRequest into a
 * RegistryRequest. CreateCommand returns a new RegistryCommand. ParseResponse moves
 * RegistryResponses back into a RegistryTaskResponse for serialization.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class RegistryModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            // No check is made on the content. A RegistryRequests property missing from the JSON
            // stays at whatever its type initializes it to when it is handed on.
            RegistryTaskRequest moduleRequest = json.ToObject<RegistryTaskRequest>();

            RegistryRequest request = new RegistryRequest()
            {
                RegistryRequests = moduleRequest.RegistryRequests
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            RegistryResponse responseObj = (RegistryResponse)commandResponse;

            RegistryTaskResponse moduleResponse = new RegistryTaskResponse()
            {
                RegistryResponses = responseObj.RegistryResponses
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new RegistryCommand();
        }
    }
}
