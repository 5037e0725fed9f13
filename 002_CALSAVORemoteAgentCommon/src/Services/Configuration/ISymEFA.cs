using System;

namespace CALSAVO.RemoteAgent.Common.Services.Configuration
{
    /// <summary>
    /// File hashes from the native hashing engine.
    /// </summary>
    public interface ISymEFA : IDisposable
    {
        bool IsActive { get; }

        void GetFileHashes(int length, string[] files, SETDADEFANamespace.HashBytes[] results);
    }
}
