// Stand-in for the raw volume device that Windows opens as \\.\C: for the drive a path is on.
// Here a volume is an NTFS image file (setting NtfsVolumeImage) and the folder that stands for
// its root (setting NtfsVolumeRoot); a path under that folder is on that volume.
using System;
using System.IO;

namespace StandIns
{
    public static class RawVolume
    {
        /// <summary>Opens the volume that path is on for reading; pathInVolume is path from the volume's root.</summary>
        public static Stream Open(string path, out string pathInVolume)
        {
            string root = Path.GetFullPath(StandInSettings.GetPath("NtfsVolumeRoot")).Replace('\\', '/').TrimEnd('/');
            string fullPath = Path.GetFullPath(path).Replace('\\', '/');
            if (!fullPath.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("no volume holds [{0}]", path));
            }
            pathInVolume = fullPath.Substring(root.Length + 1);
            return new FileStream(StandInSettings.GetPath("NtfsVolumeImage"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
