/*
 * Enumerates task codes: Copy is 0, and Unknown is set apart at 999.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public enum CopyFileInUseTaskEnum
    {
        Copy = 0,

        Unknown = 999
    }
}
