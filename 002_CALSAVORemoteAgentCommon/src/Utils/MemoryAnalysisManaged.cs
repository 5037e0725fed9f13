/*
 * Enumerates the memory of another process: ReadMemoryRegions opens the process for query and read
 * access, walks its address space from address zero with VirtualQueryEx one region at a time, and
 * yields a new buffer for each committed region whose protection is readable and not a guard page.
 * Because the method is an iterator, the process is opened only when enumeration starts, and the
 * handle is closed in the finally block when enumeration finishes or the enumerator is disposed.
 * The constructor and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// Reads a process's memory, region by region, through OpenProcess, VirtualQueryEx and
    /// ReadProcessMemory. It keeps no handle open between calls.
    /// </summary>
    public class MemoryAnalysisManaged : IDisposable
    {
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint PROCESS_VM_READ = 0x0010;
        private const uint MEM_COMMIT = 0x1000;
        private const uint PAGE_GUARD = 0x100;
        // PAGE_READONLY, PAGE_READWRITE, PAGE_WRITECOPY and their PAGE_EXECUTE_ forms.
        private const uint PAGE_READABLE = 0x02 | 0x04 | 0x08 | 0x20 | 0x40 | 0x80;

        /// <summary>
        /// Field order and types follow the Win32 MEMORY_BASIC_INFORMATION; its marshalled size is
        /// passed to VirtualQueryEx as dwLength.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORY_BASIC_INFORMATION
        {
            public IntPtr BaseAddress;
            public IntPtr AllocationBase;
            public uint AllocationProtect;
            public IntPtr RegionSize;
            public uint State;
            public uint Protect;
            public uint Type;
        }

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr VirtualQueryEx(IntPtr hProcess, IntPtr lpAddress, out MEMORY_BASIC_INFORMATION lpBuffer, IntPtr dwLength);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, IntPtr nSize, out IntPtr lpNumberOfBytesRead);

        public MemoryAnalysisManaged(EnvironmentManager env)
        {
        }

        /// <summary>
        /// The contents of each committed, readable region of the process; a region that cannot be
        /// read is skipped.
        /// </summary>
        public IEnumerable<byte[]> ReadMemoryRegions(int pid)
        {
            // Runs on the first MoveNext, not at the call, so a failed open surfaces as a
            // Win32Exception during enumeration.
            IntPtr process = WindowsKernelUtils.OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_VM_READ, false, pid);
            if (process == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenProcess " + pid);
            }
            try
            {
                MEMORY_BASIC_INFORMATION info;
                long address = 0;
                // VirtualQueryEx returns zero once the address is past the last region, which ends
                // the walk.
                while (VirtualQueryEx(process, new IntPtr(address), out info, (IntPtr)Marshal.SizeOf(typeof(MEMORY_BASIC_INFORMATION))) != IntPtr.Zero)
                {
                    // The next address is computed before the filter so that a skipped region
                    // still advances the walk and `continue` cannot repeat the same region.
                    address = info.BaseAddress.ToInt64() + info.RegionSize.ToInt64();
                    if (info.State != MEM_COMMIT || (info.Protect & PAGE_READABLE) == 0 || (info.Protect & PAGE_GUARD) != 0)
                    {
                        continue;
                    }
                    var buffer = new byte[info.RegionSize.ToInt64()];
                    IntPtr read;
                    // A failed read drops the region silently, and the byte count in `read` is not
                    // used.
                    if (ReadProcessMemory(process, info.BaseAddress, buffer, info.RegionSize, out read))
                    {
                        yield return buffer;
                    }
                }
            }
            finally
            {
                WindowsKernelUtils.CloseHandle(process);
            }
        }

        public void Dispose()
        {
        }
    }
}
