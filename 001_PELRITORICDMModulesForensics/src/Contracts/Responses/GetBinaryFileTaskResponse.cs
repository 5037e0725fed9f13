/*
 * Response carrying raw file bytes; FileBytes is null until set.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class GetBinaryFileTaskResponse
    {
        public byte[] FileBytes { get; set; }
    }
}
