namespace PELRITOR.Cache.Classes
{
    /// <summary>
    /// An AmCache entry; no job fills it yet.
    /// </summary>
    public class FileEntry
    {
    }
}
