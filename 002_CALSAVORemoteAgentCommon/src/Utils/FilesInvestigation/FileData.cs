using System;

namespace CALSAVO.RemoteAgent.Common.Utils.FilesInvestigation
{
    /// <summary>
    /// A file found by an investigation, with its UTC times.
    /// </summary>
    public class FileData
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime CreationTimeUtc { get; set; }
        public DateTime LastAccessTimeUtc { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
    }

    /// <summary>
    /// A file as reported to the server.
    /// </summary>
    public class FileDataEntity
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
    }
}
