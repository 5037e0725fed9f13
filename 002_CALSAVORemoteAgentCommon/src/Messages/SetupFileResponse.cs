using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Every line of the setupapi device log, in order.
    /// </summary>
    public class SetupFileResponse : ResponseBase
    {
        public IEnumerable<string> AllFileLines { get; set; }
    }
}
