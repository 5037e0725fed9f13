/*
 * Tree node wrapping one IRegistryKey. SubKeys holds child nodes, and GetValueByProperty maps
 * string keys to RegistryRequestInfo entries; the constructor creates both empty, so neither is
 * null at the start. GetValueNames and GetSubKeyNames each hold a single RegistryRequestInfo and
 * stay null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry
{
    public class RegistryKeyNode
    {
        public RegistryKeyNode(IRegistryKey registryKey)
        {
            SubKeys = new List<RegistryKeyNode>();
            GetValueByProperty = new Dictionary<string, RegistryRequestInfo>();
            RegistryKey = registryKey;
        }

        public List<RegistryKeyNode> SubKeys { get; set; }

        public IRegistryKey RegistryKey { get; set; }

        public RegistryRequestInfo GetValueNames { get; set; }

        public RegistryRequestInfo GetSubKeyNames { get; set; }

        public Dictionary<string, RegistryRequestInfo> GetValueByProperty { get; set; }
    }
}
