/*
 * Wraps a request id and its JSON text from ReceiveMessage into event args and raises
 * OnJsonMessageArrived; with no subscriber the message is dropped.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using System;

namespace CALSAVO.RemoteAgent.Common.InternalCommunication
{
    public class IntercomReceiver : IIntercomReceiver
    {
        public event EventHandler<JsonMessageReceivedEventArgs> OnJsonMessageArrived;

        public void ReceiveMessage(string requestId, string json)
        {
            var retVal = new JsonMessageReceivedEventArgs(requestId, json);
            // Copying the delegate first means the handler list that is checked is the one
            // invoked.
            var temp = OnJsonMessageArrived;
            if (temp != null)
            {
                temp(this, retVal);
            }
        }
    }
}
