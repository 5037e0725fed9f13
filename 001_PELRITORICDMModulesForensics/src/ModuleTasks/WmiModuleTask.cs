/*
 * Handles the WMI query task. ParseMessage copies Fields, From, Namespace and SelectAll from the
 * deserialized WmiTaskRequest into a WmiRequest without validation. CreateCommand returns a new
 * WmiCommand. ParseResponse serializes the messages of the cast WmiResponse inside a
 * WmiTaskResponse.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class WmiModuleTask : ICDMForensicsModuleTaskBase
    {
        protected override MessageBase ParseMessage(JToken json)
        {
            // Each of the four values passes through as deserialized. Whether SelectAll and Fields
            // agree is not checked here.
            WmiTaskRequest moduleRequest = json.ToObject<WmiTaskRequest>();

            WmiRequest request = new WmiRequest()
            {
                Fields = moduleRequest.Fields,
                From = moduleRequest.From,
                Namespace = moduleRequest.Namespace,
                SelectAll = moduleRequest.SelectAll
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Any response that is not a WmiResponse throws InvalidCastException.
            WmiResponse responseObj = (WmiResponse)commandResponse;

            WmiTaskResponse moduleResponse = new WmiTaskResponse()
            {
                messages = responseObj.messages
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new WmiCommand();
        }
    }
}
