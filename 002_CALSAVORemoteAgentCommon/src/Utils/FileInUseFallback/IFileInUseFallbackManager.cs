using System;

namespace CALSAVO.RemoteAgent.Common.Utils.FileInUseFallback
{
    /// <summary>
    /// Gets a copy of a file that cannot be opened: Start names the file, and
    /// TryExecuteFallbackMethod makes the copy and gives its path.
    /// </summary>
    public interface IFileInUseFallbackManager : IDisposable
    {
        void Start(string localFilePath);

        bool TryExecuteFallbackMethod(out string remoteFilePath);
    }
}
