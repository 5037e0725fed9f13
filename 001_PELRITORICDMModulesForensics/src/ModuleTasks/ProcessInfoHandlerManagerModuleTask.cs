/*
 * Translates process-information task JSON into a ProcessInfoHandlerRequest, and the command's
 * ProcessInfoManagerResponse back into JSON. ParseMessage deserializes a
 * ProcessInfoHandlerManagerTaskRequest, rejects a Command not named in
 * ProcessInfoHandlerCommandsEnum, and copies Command, FullPackageNameGatherSupport and PID.
 * ParseResponse repeats the enum check on the returned Command before copying the module, owner
 * SID and package fields. CreateCommand builds a new ProcessInfoHandlerManagerCommand from the
 * stored EnvironmentManager on each call.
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
    public class ProcessInfoHandlerManagerModuleTask : ICDMForensicsModuleTaskBase
    {
        private EnvironmentManager m_env;

        public ProcessInfoHandlerManagerModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            ProcessInfoHandlerManagerTaskRequest moduleRequest = json.ToObject<ProcessInfoHandlerManagerTaskRequest>();

            // Enum.IsDefined compares the integer value against the enum's named members. An
            // integer from the JSON that matches no member stops here with
            // ArgumentOutOfRangeException and never reaches the command. A Command absent from the
            // JSON keeps its default value and passes only if that value is named.
            if (!Enum.IsDefined(typeof(ProcessInfoHandlerCommandsEnum), (int)moduleRequest.Command))
            {
                throw new ArgumentOutOfRangeException("moduleRequest.Command", String.Format("the value of {0} is not define in the request)", moduleRequest.Command));
            }

            ProcessInfoHandlerRequest request = new ProcessInfoHandlerRequest()
            {
                Command = moduleRequest.Command,
                FullPackageNameGatherSupport = moduleRequest.FullPackageNameGatherSupport,
                PID = moduleRequest.PID
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // The cast accepts only a ProcessInfoManagerResponse; any other subtype throws
            // InvalidCastException.
            ProcessInfoManagerResponse responseObj = (ProcessInfoManagerResponse)commandResponse;

            // The check is made again on the way out, so the JSON never carries a command value
            // outside the enum.
            if (!Enum.IsDefined(typeof(ProcessInfoHandlerCommandsEnum), (int)responseObj.Command))
            {
                throw new ArgumentOutOfRangeException("responseObj.Command", String.Format("the value of {0} is not define in the response)", responseObj.Command));
            }

            ProcessInfoHandlerManagerTaskResponse moduleResponse = new ProcessInfoHandlerManagerTaskResponse()
            {
                Command = responseObj.Command,
                LoadedModules = responseObj.LoadedModules,
                OwnerSID = responseObj.OwnerSID,
                PackageFullName = responseObj.PackageFullName,
                PackageName = responseObj.PackageName
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new ProcessInfoHandlerManagerCommand(m_env);
        }
    }
}
