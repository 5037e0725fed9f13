/*
 * Adapts the PSShell task to the forensics module. ParseMessage ignores the incoming JSON and
 * always returns an empty PSShellRequest. CreateCommand builds a new PSShellCommand on the
 * EnvironmentManager given to the constructor. ParseResponse copies the command's Results into a
 * PSShellTaskResponse and serializes it to JSON.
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
    public class PSShellModuleTask : ICDMForensicsModuleTaskBase
    {
        /// <summary>
        /// Kept only to hand to each new PSShellCommand.
        /// </summary>
        private EnvironmentManager m_env;

        public PSShellModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            return new PSShellRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // Null was rejected above, and any other ResponseBase subtype fails this cast with
            // InvalidCastException.
            PSShellResponse responseObj = (PSShellResponse)commandResponse;

            PSShellTaskResponse moduleResponse = new PSShellTaskResponse()
            {
                Results = responseObj.Results
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new PSShellCommand(m_env);
        }
    }
}
