/*
 * Request describing one local file plus rename, delete and mutex options; with no constructor,
 * the strings and DeleteSizeKB start null and both flags false.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class GetBinaryFileTaskRequest
    {
        public string LocalPath { get; set; }

        public bool ShouldBeRenamed { get; set; }

        public bool ShouldBeDeleted { get; set; }

        public int? DeleteSizeKB { get; set; }

        public string HashedMutexName { get; set; }
    }
}
