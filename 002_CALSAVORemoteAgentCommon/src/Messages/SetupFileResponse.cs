/*
 * A response carrying a file's text as the lines in AllFileLines.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class SetupFileResponse : ResponseBase
    {
        public IEnumerable<string> AllFileLines { get; set; }
    }
}
