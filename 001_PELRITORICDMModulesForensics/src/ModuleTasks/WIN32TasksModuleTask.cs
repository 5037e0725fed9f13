/*
 * Handles the WIN32 tasks request, which has no parameters. ParseMessage returns a new
 * WIN32TasksRequest without reading the JSON, and CreateCommand returns a new WIN32TasksCommand.
 * ParseResponse copies ScheduleTasks from the cast WIN32TasksResponse into a
 * WIN32TasksTaskResponse and serializes it with JToken.FromObject.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class WIN32TasksModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            return new WIN32TasksRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Only a WIN32TasksResponse passes this cast; any other subtype throws
            // InvalidCastException.
            WIN32TasksResponse responseObj = (WIN32TasksResponse)commandResponse;

            WIN32TasksTaskResponse moduleResponse = new WIN32TasksTaskResponse()
            {
                ScheduleTasks = responseObj.ScheduleTasks
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new WIN32TasksCommand();
        }
    }
}
