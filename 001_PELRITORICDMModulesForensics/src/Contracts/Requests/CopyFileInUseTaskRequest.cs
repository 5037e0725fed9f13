/*
 * Request naming a source and a destination path; the constructor presets Command to Copy, so
 * callers need only set the two paths.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class CopyFileInUseTaskRequest
    {
        public CopyFileInUseTaskRequest()
        {
            Command = CopyFileInUseTaskEnum.Copy;
        }

        public CopyFileInUseTaskEnum Command { get; set; }

        public string CopyFromPath { get; set; }

        public string CopyToPath { get; set; }
    }
}
