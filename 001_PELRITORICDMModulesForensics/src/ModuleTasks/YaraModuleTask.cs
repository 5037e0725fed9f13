/*
 * Handles the YARA task. ParseMessage deserializes a YaraTaskRequest, rejects a Command not named
 * in YaraCommandsEnum, and forwards Command, MatchRequestOptions and YaraConfig in a YaraRequest.
 * CreateCommand returns a new YaraCommands. ParseResponse checks the returned Command the same
 * way, then serializes Command, Matches and Success in a YaraTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class YaraModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            YaraTaskRequest moduleRequest = json.ToObject<YaraTaskRequest>();

            // The enum check covers only Command. MatchRequestOptions and YaraConfig are passed on
            // unchecked, and at their defaults when missing from the JSON.
            if (!Enum.IsDefined(typeof(YaraCommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            YaraRequest request = new YaraRequest()
            {
                Command = moduleRequest.Command,
                MatchRequestOptions = moduleRequest.MatchRequestOptions,
                YaraConfig = moduleRequest.YaraConfig
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // A response that is not a YaraResponse throws InvalidCastException; null was rejected
            // above.
            YaraResponse responseObj = (YaraResponse)commandResponse;

            // Success is copied as reported, so a response with a named Command and Success false
            // still yields JSON.
            if (!Enum.IsDefined(typeof(YaraCommandsEnum), (int)responseObj.Command))
            {
                throw new ArgumentOutOfRangeException("responseObj.Command", String.Format("the value of {0} is not define in the response)", responseObj.Command));
            }

            YaraTaskResponse moduleResponse = new YaraTaskResponse()
            {
                Command = responseObj.Command,
                Matches = responseObj.Matches,
                Success = responseObj.Success
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new YaraCommands();
        }
    }
}
