/*
 * Pairs a file's metadata with an IsExe flag; the FileData constructor copies the UTC creation,
 * access and write times plus path and name into a new FileDataEntity, leaving IsExe false.
 */
using CALSAVO.RemoteAgent.Common.Utils.FilesInvestigation;

namespace CALSAVO.RemoteAgent.Common.Utils.Autorun
{
    public class AdvancedFileInfo
    {
        public AdvancedFileInfo()
        {
        }

        public AdvancedFileInfo(FileData file)
        {
            File = new FileDataEntity
                       {
                           CreationTime = file.CreationTimeUtc,
                           LastAccessTime = file.LastAccessTimeUtc,
                           LastWriteTime = file.LastWriteTimeUtc,
                           Path = file.Path,
                           Name = file.Name
                       };
        }

        public FileDataEntity File { get; set; }

        public bool IsExe { get; set; }
    }
}
