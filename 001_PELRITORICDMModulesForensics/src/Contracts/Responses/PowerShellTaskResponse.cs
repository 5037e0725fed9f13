/*
 * Response carrying one Result string, null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class PowerShellTaskResponse
    {
        public string Result { get; set; }
    }
}
