/*
 * Request carrying one RelativePath string, null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class WinDirFileHandlerTaskRequest
    {
        public string RelativePath { get; set; }
    }
}
