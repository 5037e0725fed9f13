/*
 * Managed layouts for the session entries WTSEnumerateSessions returns and their connection
 * states, marshalled field by field in declared order.
 */
using System.Runtime.InteropServices;

namespace CALSAVO.RemoteAgent.Common.Utils.LSA
{
    /// <summary>
    /// One entry of the array WTSEnumerateSessions returns (WTS_SESSION_INFOA).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WTS_SESSION_INFO
    {
        public int SessionID;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pWinStationName;
        public WTS_CONNECTSTATE_CLASS State;
    }

    public enum WTS_CONNECTSTATE_CLASS
    {
        /// <summary>
        /// Values count up from 0 in this order to match the native enum, so reordering changes
        /// meanings.
        /// </summary>
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit
    }
}
