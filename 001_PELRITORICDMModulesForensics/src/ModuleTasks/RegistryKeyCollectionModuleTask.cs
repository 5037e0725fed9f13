using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.Registry;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// Hands the request to the registry collection helper, which reads the registry itself; the
    /// keys under the request's paths, "*" segments expanded.
    /// </summary>
    public class RegistryKeyCollectionModuleTask : IICDMModuleTask
    {
        public JToken ExecuteTask(JToken json)
        {
            RegistryKeyCollectionTaskRequest request = json.ToObject<RegistryKeyCollectionTaskRequest>();

            RegistryKeyCollectionTaskResponse moduleResponse = new RegistryKeyCollectionTaskResponse()
            {
                RegistryKeyResults = Collect(request)
            };

            return JToken.FromObject(moduleResponse);
        }

        protected virtual IEnumerable<RegistryKeyResult> Collect(RegistryKeyCollectionTaskRequest request)
        {
            return RegistryCollectionHelper.GetRegistryCollection(request);
        }

        public virtual void Dispose()
        {
        }
    }
}
