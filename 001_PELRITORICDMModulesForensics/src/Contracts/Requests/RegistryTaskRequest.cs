/*
 * Request carrying registry queries as RegistryRequestInfo entries. The constructor starts
 * RegistryRequests as an empty List, so it is non-null until a caller replaces it. The property
 * exposes the list only as IEnumerable.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using System.Reflection;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class RegistryTaskRequest
    {
        private readonly HashSet<RegistryRequestInfo> m_registryRequest;
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IEnumerable<RegistryRequestInfo> RegistryRequests { get; set; }

        public RegistryTaskRequest()
        {
            m_registryRequest = new HashSet<RegistryRequestInfo>();
            RegistryRequests = new List<RegistryRequestInfo>();
        }
    }
}
