namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// Polled by long work to stop early.
    /// </summary>
    public interface ICancellationToken
    {
        bool IsCanceled { get; }
    }
}
