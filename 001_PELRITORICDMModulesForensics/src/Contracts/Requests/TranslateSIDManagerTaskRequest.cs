/*
 * Request carrying a single security identifier string, null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class TranslateSIDManagerTaskRequest
    {
        public string SecurityIdentifier { get; set; }
    }
}
