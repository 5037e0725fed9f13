/*
 * Response returning match strings, a Success flag that defaults to false, and a YaraCommandsEnum
 * Command value.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class YaraTaskResponse
    {
        public IEnumerable<string> Matches { get; set; }

        public bool Success { get; set; }

        public YaraCommandsEnum Command { get; set; }
    }
}
