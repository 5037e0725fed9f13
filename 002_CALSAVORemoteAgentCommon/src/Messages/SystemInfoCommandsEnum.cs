namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Unknown is pinned at 999 so values added later do not shift it.
    /// </summary>
    public enum SystemInfoCommandsEnum
    {
        QueryDosDevice,
        Unknown = 999
    }
}
