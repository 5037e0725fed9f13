/*
 * Handles SID translation. ParseMessage reads a TranslateSIDManagerTaskRequest and passes its
 * SecurityIdentifier, unchecked, into a TranslateSIDLocalRequest. CreateCommand returns a new
 * TranslateSIDManagerCommand. ParseResponse casts the result to TranslateSIDLocalResponse and
 * returns its SamAccount inside a serialized TranslateSIDManagerTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class TranslateSIDManagerModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            // No format check is done on SecurityIdentifier here. A missing property reaches the
            // request at its default value.
            TranslateSIDManagerTaskRequest moduleRequest = json.ToObject<TranslateSIDManagerTaskRequest>();

            TranslateSIDLocalRequest request = new TranslateSIDLocalRequest()
            {
                SecurityIdentifier = moduleRequest.SecurityIdentifier
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // A response of any other type throws InvalidCastException.
            TranslateSIDLocalResponse responseObj = (TranslateSIDLocalResponse)commandResponse;

            TranslateSIDManagerTaskResponse moduleResponse = new TranslateSIDManagerTaskResponse()
            {
                SamAccount = responseObj.SamAccount
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new TranslateSIDManagerCommand();
        }
    }
}
