/*
 * Maps the Strings2 task between JSON and the command layer. ParseMessage deserializes a
 * Strings2TaskRequest, validates Command against Strings2CommandsEnum, and forwards Command and
 * ProcessID in a Strings2Request. CreateCommand builds a new Strings2Commands from the
 * EnvironmentManager given to the constructor. ParseResponse validates the returned Command the
 * same way and serializes it together with Strings in a Strings2TaskResponse.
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
    public class Strings2ModuleTask : ICDMForensicsModuleTaskBase
    {
        private EnvironmentManager m_env;
        public Strings2ModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            // If the JSON omits ProcessID, it reaches the request at its default value, because
            // ToObject leaves missing properties untouched.
            Strings2TaskRequest moduleRequest = json.ToObject<Strings2TaskRequest>();

            // Request and response are both checked against Strings2CommandsEnum, so a value passes
            // going out only if it also passes coming back.
            if (!Enum.IsDefined(typeof(Strings2CommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            Strings2Request request = new Strings2Request()
            {
                Command = moduleRequest.Command,
                ProcessID = moduleRequest.ProcessID
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Requires a Strings2Response; other subtypes throw InvalidCastException.
            Strings2Response responseObj = (Strings2Response)commandResponse;

            // An unnamed Command in the response throws here, before any JSON is produced.
            if (!Enum.IsDefined(typeof(Strings2CommandsEnum), (int)responseObj.Command))
            {
                throw new ArgumentOutOfRangeException("responseObj.Command", String.Format("the value of {0} is not define in the response)", responseObj.Command));
            }

            Strings2TaskResponse moduleResponse = new Strings2TaskResponse()
            {
                Strings = responseObj.Strings,
                Command = responseObj.Command
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new Strings2Commands(m_env);
        }
    }
}
