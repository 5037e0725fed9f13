// Stand-in for ForensicsAPI.Utils.RecentFileCacheParser, a library that cannot be had here. It
// parses the RecentFileCache.bcf format: a 20-byte header, then per entry a 4-byte character
// count, the path in UTF-16LE and its 2-byte terminator.
using System;
using System.Collections.Generic;
using System.Text;

namespace ForensicsAPI.Utils
{
    public class RecentFileCacheParser
    {
        private const int HEADER_SIZE = 20;

        public RecentFileCacheParser(byte[] rawBytes)
        {
            RecentFilePathList = new List<string>();
            int offset = HEADER_SIZE;
            while (offset + 4 <= rawBytes.Length)
            {
                int chars = BitConverter.ToInt32(rawBytes, offset);
                offset += 4;
                RecentFilePathList.Add(Encoding.Unicode.GetString(rawBytes, offset, chars * 2));
                offset += chars * 2 + 2;
            }
        }

        public List<string> RecentFilePathList { get; private set; }
    }
}
