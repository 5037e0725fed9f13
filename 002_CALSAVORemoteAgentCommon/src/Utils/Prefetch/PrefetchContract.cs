namespace CALSAVO.RemoteAgent.Common.Utils.Prefetch
{
    /// <summary>
    /// A parsed prefetch record; no job fills it yet.
    /// </summary>
    public class PrefetchContract
    {
    }
}
