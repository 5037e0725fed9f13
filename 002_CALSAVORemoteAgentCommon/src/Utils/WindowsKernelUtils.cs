/*
 * Thin kernel32 bindings for loading libraries, resolving exports and opening or closing process
 * handles. Next to them sit checks for process bitness and the Windows 7 version number, and a
 * helper that turns the thread's last Win32 error into an exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class WindowsKernelUtils
    {
        #region WIN32 API

        /// <summary>
        /// SetLastError = true on these imports keeps the error code that AssertWin32Error later
        /// reads through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = false)]
        public static extern IntPtr LoadLibrary(
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(
            IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
        #endregion //WIN32 API

        #region Methods
        /// <summary>
        /// This tests the pointer size of the current process, not of the OS, so a 32-bit process
        /// on 64-bit Windows gets false.
        /// </summary>
        public static bool IsWin64()
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Version 6.1 is the number Windows 7 and Windows Server 2008 R2 report; any other major
        /// or minor number gives false.
        /// </summary>
        public static bool IsWin7()
        {
            return (Environment.OSVersion.Version.Major == 6 &&
                Environment.OSVersion.Version.Minor == 1);
        }

        /// <summary>
        /// Same test as IsWin7.
        /// </summary>
        public static bool IsWin7New()
        {
            return (Environment.OSVersion.Version.Major == 6 &&
                Environment.OSVersion.Version.Minor == 1);
        }

        /// <summary>
        /// Call this right after the failing P/Invoke, because a later call that sets the last
        /// error overwrites it. A code of zero returns quietly; otherwise the system message and
        /// moreInfo are wrapped in an ExternalException.
        /// </summary>
        public static void AssertWin32Error(string moreInfo = "")
        {
            int error = Marshal.GetLastWin32Error();
            Win32Exception win32Exception = new Win32Exception(error);

            if(error != 0)
            {
                throw new ExternalException(
                    string.Format("win32Exception[{0}]::moreInfo[{1}]",
                        win32Exception.Message, moreInfo));
            }

        }

        #endregion //Methods
    }
}
