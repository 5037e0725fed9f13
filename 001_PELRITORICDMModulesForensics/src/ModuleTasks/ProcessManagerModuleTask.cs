/*
 * Bridges the process task between JSON and the command layer. ParseMessage deserializes a
 * ProcessManagerTaskRequest, rejects a Command that ProcessManagerCommandsEnum does not name, and
 * forwards only that Command. CreateCommand returns a new ProcessManagerCommand, which needs no
 * environment. ParseResponse copies Processes into a ProcessManagerTaskResponse and serializes it.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class ProcessManagerModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            ProcessManagerTaskRequest moduleRequest = json.ToObject<ProcessManagerTaskRequest>();

            // An integer value with no named member throws here. Any other field of the task
            // request is dropped, since only Command is copied below.
            if (!Enum.IsDefined(typeof(ProcessManagerCommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            ProcessManagerRequest request = new ProcessManagerRequest()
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

            // Throws InvalidCastException for any ResponseBase that is not a
            // ProcessManagerResponse.
            ProcessManagerResponse responseObj = (ProcessManagerResponse)commandResponse;

            ProcessManagerTaskResponse moduleResponse = new ProcessManagerTaskResponse()
            {
                Processes = responseObj.Processes
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new ProcessManagerCommand();
        }
    }
}
