using System.IO;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// True for an existing file that starts with the executable image signature "MZ".
        /// </summary>
        public static bool IsExeFile(this FileInfo file)
        {
            if (!file.Exists || file.Length < 2)
            {
                return false;
            }
            using (FileStream stream = file.OpenRead())
            {
                return stream.ReadByte() == 'M' && stream.ReadByte() == 'Z';
            }
        }
    }
}
