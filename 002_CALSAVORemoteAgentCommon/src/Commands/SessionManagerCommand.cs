using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils.LSA;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Lists the Terminal Services sessions of this machine with each one's user.
    /// </summary>
    public class SessionManagerCommand : ICommand
    {
        public ResponseBase Execute(MessageBase msg)
        {
            var sessions = new List<TimelineSession>();
            using (var sessionsEnum = new WTSEnumerateSessions(IntPtr.Zero, 0, 1))
            {
                if (sessionsEnum.RetVal == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                int size = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                for (int i = 0; i < sessionsEnum.Count; i++)
                {
                    var info = (WTS_SESSION_INFO)Marshal.PtrToStructure(sessionsEnum.SessionInfoPtr + i * size, typeof(WTS_SESSION_INFO));
                    sessions.Add(new TimelineSession
                    {
                        SessionId = info.SessionID,
                        WinStationName = info.pWinStationName,
                        State = info.State.ToString(),
                        UserName = GetUserName(info.SessionID)
                    });
                }
            }
            return new SessionResponse { SessionsData = sessions };
        }

        private static string GetUserName(int sessionId)
        {
            IntPtr buffer;
            int bytes;
            if (!LsaUtils.WTSQuerySessionInformation(IntPtr.Zero, sessionId, LsaUtils.WTSUserName, out buffer, out bytes))
            {
                return null;
            }
            string userName = Marshal.PtrToStringAnsi(buffer);
            LsaUtils.WTSFreeMemory(buffer);
            return userName;
        }

        public void Dispose()
        {
        }
    }
}
