/*
 * Handles the setup-file task. ParseMessage returns a parameterless SetupFileRequest without
 * reading the JSON. CreateCommand builds a new SetupFileCommand on the EnvironmentManager kept
 * from the constructor. ParseResponse turns a SetupFileResponse into JSON by copying AllFileLines
 * into a SetupFileTaskResponse.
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
    public class SetupFileModuleTask : ICDMForensicsModuleTaskBase
    {
        private EnvironmentManager m_env;
        public SetupFileModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            return new SetupFileRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Null was rejected above; any other ResponseBase subtype throws InvalidCastException
            // on this cast.
            SetupFileResponse responseObj = (SetupFileResponse)commandResponse;

            SetupFileTaskResponse moduleResponse = new SetupFileTaskResponse()
            {
                AllFileLines = responseObj.AllFileLines
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new SetupFileCommand(m_env);
        }
    }
}
