/*
 * Response carrying a sequence of strings and the command kind in Command.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class Strings2Response : ResponseBase
    {
        public IEnumerable<string> Strings { get; set; }

        public Strings2CommandsEnum Command { get; set; }
    }
}
