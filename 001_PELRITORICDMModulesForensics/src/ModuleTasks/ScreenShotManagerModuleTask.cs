/*
 * Handles the screenshot task. The incoming JSON is never read, because ParseMessage always
 * returns a new ScreenShotRequest. CreateCommand supplies a new ScreenShotManagerCommand.
 * ParseResponse casts the command's response to ScreenShotResponse and serializes its SessionsData
 * inside a ScreenShotManagerTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class ScreenShotManagerModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            return new ScreenShotRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Any response type other than ScreenShotResponse throws InvalidCastException.
            ScreenShotResponse responseObj = (ScreenShotResponse)commandResponse;

            ScreenShotManagerTaskResponse moduleResponse = new ScreenShotManagerTaskResponse()
            {
                SessionsData = responseObj.SessionsData
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new ScreenShotManagerCommand();
        }
    }
}
