/*
 * Response returning a sequence of strings plus a Command value; neither is initialized, so both
 * hold their defaults until set.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class Strings2TaskResponse
    {
        public IEnumerable<string> Strings { get; set; }

        public Strings2CommandsEnum Command { get; set; }
    }
}
