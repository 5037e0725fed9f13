namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Values are explicit so command numbers stay stable if members are reordered.
    /// </summary>
    public enum FileInfoCommandsEnum
    {
        GetRemoteFilesInfo = 0,

        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
