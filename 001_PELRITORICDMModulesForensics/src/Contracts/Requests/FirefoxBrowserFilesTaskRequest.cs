/*
 * Holds one nullable size limit, MaxTotalSize, which stays null unless a caller sets it.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class FirefoxBrowserFilesTaskRequest
    {
        public long? MaxTotalSize { get; set; }
    }
}
