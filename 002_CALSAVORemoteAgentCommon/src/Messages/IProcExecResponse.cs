namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// The outcome of a launched process.
    /// </summary>
    public interface IProcExecResponse
    {
    }
}
