/*
 * Event data carrying a request id and its JSON text. The parameterless constructor leaves both
 * null for the setters to fill later.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.InternalCommunication
{
    public class JsonMessageReceivedEventArgs : EventArgs
    {
        public JsonMessageReceivedEventArgs(string requestId, string json)
        {
            RequestId = requestId;
            Json = json;
        }

        public JsonMessageReceivedEventArgs()
        {
        }

        public string RequestId { get; set; }
        public string Json { get; set; }
    }
}
