namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    /// <summary>
    /// Values are explicit so command numbers stay stable if members are reordered.
    /// </summary>
    public enum FileInfoTasksEnum
    {
        GetRemoteFilesInfo = 0,

        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
