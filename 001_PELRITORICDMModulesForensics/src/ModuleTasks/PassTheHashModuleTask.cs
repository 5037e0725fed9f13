using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using PELRITOR.ICDM.Modules.Forensics.Logic.PassTheHash;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// Lists the logged-on users and the logon sessions that WMI reports; either list is null when
    /// its query failed.
    /// </summary>
    public class PassTheHashModuleTask : IICDMModuleTask
    {
        public JToken ExecuteTask(JToken json)
        {
            json.ToObject<PassTheHashTaskRequest>();

            PassTheHashResponse moduleResponse = new PassTheHashResponse()
            {
                LogonUsers = PassTheHashHelper.GetLoggedOnUsers(),
                LogonSessions = PassTheHashHelper.GetLoggedOnSessions()
            };

            return JToken.FromObject(moduleResponse);
        }

        public void Dispose()
        {
        }
    }
}
