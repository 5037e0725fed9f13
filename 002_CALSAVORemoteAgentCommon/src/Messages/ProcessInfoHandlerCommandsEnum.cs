namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Dispose frees what the asynchronous FillInfo acquired, so it is meant to follow FillInfo.
    /// </summary>
    public enum ProcessInfoHandlerCommandsEnum
    {
        /// <summary>
        /// Fill given info for a specific process.
        /// </summary>
        FillInfo = 0,

        /// <summary>
        /// Free resources (from async method 'FillInfo')
        /// </summary>
        Dispose = 1,

        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
