using System;

namespace CALSAVO.RemoteAgent.Common.InternalCommunication
{
    /// <summary>
    /// Where the collector's JSON requests come in.
    /// </summary>
    public interface IIntercomReceiver
    {
        event EventHandler<JsonMessageReceivedEventArgs> OnJsonMessageArrived;

        void ReceiveMessage(string requestId, string json);
    }
}
