/*
 * Response carrying match strings, a success flag and the command kind in Command.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class YaraResponse : ResponseBase
    {
        public IEnumerable<string> Matches { get; set; }

        public bool Success{ get; set; }

        public YaraCommandsEnum Command { get; set; }
    }
}
