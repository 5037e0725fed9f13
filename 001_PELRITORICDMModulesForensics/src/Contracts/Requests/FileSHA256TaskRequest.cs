/*
 * Request carrying one file path, FullFilePath, with no default or validation.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class FileSHA256TaskRequest
    {
        public string FullFilePath { get; set; }
    }
}
