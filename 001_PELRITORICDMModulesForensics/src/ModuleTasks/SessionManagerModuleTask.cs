/*
 * Handles the session task, which takes no request parameters. ParseMessage returns a new
 * SessionRequest regardless of the JSON, and CreateCommand returns a new SessionManagerCommand.
 * ParseResponse requires a non-null SessionResponse and copies its SessionsData into a
 * SessionManagerTaskResponse, which is then serialized to JSON.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class SessionManagerModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            return new SessionRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // A response that is not a SessionResponse fails this cast with InvalidCastException.
            SessionResponse responseObj = (SessionResponse)commandResponse;

            SessionManagerTaskResponse moduleResponse = new SessionManagerTaskResponse()
            {
                SessionsData = responseObj.SessionsData
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new SessionManagerCommand();
        }
    }
}
