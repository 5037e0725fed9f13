/*
 * Response carrying a single Result string, null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class FileSHA256TaskResponse
    {
        public string Result { get; set; }
    }
}
