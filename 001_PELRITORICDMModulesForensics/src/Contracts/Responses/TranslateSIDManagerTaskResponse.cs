/*
 * Response carrying one SamAccount string, null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class TranslateSIDManagerTaskResponse
    {
        public string SamAccount { get; set; }
    }
}
