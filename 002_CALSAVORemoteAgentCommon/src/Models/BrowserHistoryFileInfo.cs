namespace CALSAVO.RemoteAgent.Common.Models
{
    /// <summary>
    /// A collected browser history file; no job fills it yet.
    /// </summary>
    public class BrowserHistoryFileInfo
    {
    }
}
