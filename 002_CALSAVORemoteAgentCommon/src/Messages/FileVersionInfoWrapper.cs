using System.Diagnostics;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// The version fields of a file, copied from its FileVersionInfo.
    /// </summary>
    public class FileVersionInfoWrapper
    {
        public FileVersionInfoWrapper(FileVersionInfo info)
        {
            FileName = info.FileName;
            FileVersion = info.FileVersion;
            ProductVersion = info.ProductVersion;
            ProductName = info.ProductName;
            CompanyName = info.CompanyName;
            FileDescription = info.FileDescription;
            OriginalFilename = info.OriginalFilename;
            InternalName = info.InternalName;
            LegalCopyright = info.LegalCopyright;
        }

        public string FileName { get; set; }

        public string FileVersion { get; set; }

        public string ProductVersion { get; set; }

        public string ProductName { get; set; }

        public string CompanyName { get; set; }

        public string FileDescription { get; set; }

        public string OriginalFilename { get; set; }

        public string InternalName { get; set; }

        public string LegalCopyright { get; set; }
    }
}
