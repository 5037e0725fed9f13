/*
 * Response with one Status flag, false unless set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class CopyFileInUseTaskResponse
    {
        public bool Status { get; set; }
    }
}
