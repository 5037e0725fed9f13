/*
 * Response wrapping Message items in the lowercase messages property, null until set.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class WmiTaskResponse
    {
        public IEnumerable<Message> messages { get; set; }
    }
}
