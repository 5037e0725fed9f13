/*
 * Handles the Windows directory file task. ParseMessage forwards RelativePath from the
 * deserialized WinDirFileHandlerTaskRequest. CreateCommand builds a new WinDirFileHandlerCommand
 * around the IUtilsManager passed to the constructor. ParseResponse returns FileVersionInfo and
 * IsFileExists from the WinDirFileHandlerResponse as JSON.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Comm;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using System;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    public class WinDirFileHandlerModuleTask : ICDMForensicsModuleTaskBase
    {
        /// <summary>
        /// Kept only to give to each WinDirFileHandlerCommand; the constructor does not check it
        /// for null.
        /// </summary>
        private IUtilsManager m_utilsManager;
        public WinDirFileHandlerModuleTask(IUtilsManager utilsManager)
        {
            m_utilsManager = utilsManager;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            WinDirFileHandlerTaskRequest moduleRequest = json.ToObject<WinDirFileHandlerTaskRequest>();

            // RelativePath is passed through as received, with no path check in this method.
            WinDirFileHandlerRequest request = new WinDirFileHandlerRequest()
            {
                RelativePath = moduleRequest.RelativePath
            };

            return request;
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // A wrong response subtype throws InvalidCastException here.
            WinDirFileHandlerResponse responseObj = (WinDirFileHandlerResponse)commandResponse;

            WinDirFileHandlerTaskResponse moduleResponse = new WinDirFileHandlerTaskResponse()
            {
                FileVersionInfo = responseObj.FileVersionInfo,
                IsFileExists = responseObj.IsFileExists
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new WinDirFileHandlerCommand(m_utilsManager);
        }
    }
}
