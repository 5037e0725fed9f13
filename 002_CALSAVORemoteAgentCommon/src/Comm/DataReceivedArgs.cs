using System;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// Carries the bytes of one fully reassembled message to DataReceived handlers.
    /// </summary>
    public class DataReceivedArgs : EventArgs
    {
        public DataReceivedArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }
}
