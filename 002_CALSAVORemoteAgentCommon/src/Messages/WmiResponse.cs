/*
 * Response holding a sequence of Message items in the lowercase messages property.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WmiResponse : ResponseBase
    {
        public IEnumerable<Message> messages { get; set; }
    }
}
