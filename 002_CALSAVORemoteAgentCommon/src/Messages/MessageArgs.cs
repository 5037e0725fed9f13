/*
 * Event data that carries a single MessageBase, fixed when the event args are built.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class MessageArgs : EventArgs
    {
        public MessageArgs(MessageBase message)
        {
            Message = message;
        }

        public MessageBase Message { get; private set; }
    }
}
