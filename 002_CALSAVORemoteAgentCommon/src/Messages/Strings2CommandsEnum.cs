namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Dispose frees resources held for string extraction after GetStringsFromProcess requests.
    /// </summary>
    public enum Strings2CommandsEnum
    {
        GetStringsFromProcess = 0,

        /// <summary>
        /// Dispose resources
        /// </summary>
        Dispose = 1,
        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
