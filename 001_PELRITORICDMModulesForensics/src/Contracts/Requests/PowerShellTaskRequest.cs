/*
 * Request with a Script string and an IsEncoded flag that defaults to false.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class PowerShellTaskRequest
    {
        public string Script { get; set; }
        public bool IsEncoded { get; set; }
    }
}
