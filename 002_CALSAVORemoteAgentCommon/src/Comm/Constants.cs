namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// Settings shared by both ends of the agent's pipe.
    /// </summary>
    public static class Constants
    {
        // Milliseconds a client waits for the server's pipe, and a server for its client.
        public const int ClientPipeConnectTimeout = 5000;
    }
}
