using System;
using System.Runtime.InteropServices;

namespace CALSAVO.RemoteAgent.Common.Utils.LSA
{
    /// <summary>
    /// Terminal Services calls of wtsapi32 (ANSI entry points); buffers they return go back
    /// through WTSFreeMemory.
    /// </summary>
    public static class LsaUtils
    {
        public const int WTSUserName = 5;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern int WTSEnumerateSessions(IntPtr hServer, int reserved, int version, ref IntPtr ppSessionInfo, ref int pCount);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, int wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr pMemory);
    }
}
