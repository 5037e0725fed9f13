/*
 * Wraps the recent-file-cache task. ParseMessage disregards the JSON and returns an empty
 * RecentFileCacheRequest, so the request carries no parameters. CreateCommand returns a new
 * RecentFileCacheCommand built on the EnvironmentManager from the constructor. ParseResponse casts
 * the result to RecentFileCacheResponse and returns its Results, wrapped in a
 * RecentFileCacheTaskResponse, as JSON.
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
    public class RecentFileCacheModuleTask : ICDMForensicsModuleTaskBase
    {
        private EnvironmentManager m_env;
        public RecentFileCacheModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        protected override MessageBase ParseMessage(JToken json)
        {
            return new RecentFileCacheRequest();
        }

        protected override JToken ParseResponse(ResponseBase commandResponse)
        {
            if (commandResponse == null)
            {
                throw new ArgumentNullException("commandResponse");
            }

            // A null response already threw ArgumentNullException above; a wrong subtype throws
            // InvalidCastException here.
            RecentFileCacheResponse responseObj = (RecentFileCacheResponse)commandResponse;

            RecentFileCacheTaskResponse moduleResponse = new RecentFileCacheTaskResponse()
            {
                Results = responseObj.Results
            };

            return JToken.FromObject(moduleResponse);
        }

        protected override ICommand CreateCommand()
        {
            return new RecentFileCacheCommand(m_env);
        }
    }
}
