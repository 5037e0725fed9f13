/*
 * Response wrapping RegistryKeyResult items in RegistryKeyResults, which stays null until
 * assigned.
 */
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class RegistryKeyCollectionTaskResponse
    {
        public IEnumerable<RegistryKeyResult> RegistryKeyResults { get; set; }
    }
}
