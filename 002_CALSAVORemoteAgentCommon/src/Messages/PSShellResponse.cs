/*
 * A response whose Results holds ShellInfo entries: user, history file path and commands.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class PSShellResponse : ResponseBase
    {
        public IEnumerable<ShellInfo> Results { get; set; }
    }
}
