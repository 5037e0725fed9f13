using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Fills a process's loaded modules, owner SID and package names. The process handle that
    /// FillInfo opens is held until Dispose.
    /// </summary>
    public class ProcessInfoHandlerManagerCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const uint TOKEN_QUERY = 0x0008;
        private const int TokenUser = 1;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        private IntPtr m_processHandle;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPackageFullName(IntPtr hProcess, ref uint packageFullNameLength, StringBuilder packageFullName);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, uint tokenInformationLength, out uint returnLength);

        public ProcessInfoHandlerManagerCommand(EnvironmentManager env)
        {
        }

        public ResponseBase Execute(MessageBase msg)
        {
            var req = (ProcessInfoHandlerRequest)msg;
            var res = new ProcessInfoManagerResponse { Command = req.Command };
            switch (req.Command)
            {
                case ProcessInfoHandlerCommandsEnum.FillInfo:
                    FillInfo(req, res);
                    break;
                case ProcessInfoHandlerCommandsEnum.Dispose:
                    Dispose();
                    break;
                default:
                    s_log.Error("ExecuteMatchCommand::Unknown::[{0}]", req.Command);
                    break;
            }
            return res;
        }

        private void FillInfo(ProcessInfoHandlerRequest req, ProcessInfoManagerResponse res)
        {
            int pid = int.Parse(req.PID);
            using (Process process = Process.GetProcessById(pid))
            {
                res.LoadedModules = process.Modules.Cast<ProcessModule>().Select(m => m.ModuleName).ToList();
            }

            m_processHandle = WindowsKernelUtils.OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
            if (m_processHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenProcess " + pid);
            }
            res.OwnerSID = GetOwnerSID(m_processHandle);

            if (req.FullPackageNameGatherSupport)
            {
                uint length = 0;
                if (GetPackageFullName(m_processHandle, ref length, null) == ERROR_INSUFFICIENT_BUFFER)
                {
                    var fullName = new StringBuilder((int)length);
                    if (GetPackageFullName(m_processHandle, ref length, fullName) == 0)
                    {
                        // A full name is Name_Version_Architecture_ResourceId_PublisherId.
                        res.PackageFullName = fullName.ToString();
                        res.PackageName = res.PackageFullName.Split('_')[0];
                    }
                }
            }
        }

        private static string GetOwnerSID(IntPtr processHandle)
        {
            IntPtr token;
            if (!OpenProcessToken(processHandle, TOKEN_QUERY, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenProcessToken");
            }
            try
            {
                uint length;
                GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out length);
                IntPtr tokenUser = Marshal.AllocHGlobal((int)length);
                try
                {
                    if (!GetTokenInformation(token, TokenUser, tokenUser, length, out length))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "GetTokenInformation");
                    }
                    // TOKEN_USER starts with the pointer to the user's SID.
                    return new SecurityIdentifier(Marshal.ReadIntPtr(tokenUser)).Value;
                }
                finally
                {
                    Marshal.FreeHGlobal(tokenUser);
                }
            }
            finally
            {
                WindowsKernelUtils.CloseHandle(token);
            }
        }

        public void Dispose()
        {
            if (m_processHandle != IntPtr.Zero)
            {
                WindowsKernelUtils.CloseHandle(m_processHandle);
                m_processHandle = IntPtr.Zero;
            }
        }
    }
}
