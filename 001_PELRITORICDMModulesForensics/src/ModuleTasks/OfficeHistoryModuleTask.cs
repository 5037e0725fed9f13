using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.Registry;
using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// The Office recent files of every user hive; only the request's timeout is used.
    /// </summary>
    public class OfficeHistoryModuleTask : RegistryKeyCollectionModuleTask
    {
        protected override IEnumerable<RegistryKeyResult> Collect(RegistryKeyCollectionTaskRequest request)
        {
            return RegistryCollectionHelper.GetOfficeHistoryRegistryKeyCollection(request);
        }
    }
}
