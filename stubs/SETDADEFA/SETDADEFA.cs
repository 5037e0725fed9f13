// Stand-in for the native hashing engine's interop types (SETDADEFANamespace), with which
// SymEFAManaged calls the engine; the engine's own stand-in is stubs/native/SETDADEFA. Only the
// members SymEFAManaged calls.
using System;
using System.Runtime.InteropServices;

namespace SETDADEFANamespace
{
    /// <summary>The engine's export A1: its ISETDADEFAInt as an IUnknown pointer.</summary>
    public delegate IntPtr GetEfaCliHlpInt();

    /// <summary>The SHA-256 of one file.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HashBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Bytes;
    }

    [ComImport, Guid("5c3408a3-5932-4d02-b447-298127f33bc1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISETDADEFAInt
    {
        /// <summary>1 when the engine started.</summary>
        int Start([MarshalAs(UnmanagedType.LPWStr)] string applicationBase);

        /// <summary>Fills results[i] with the hash of files[i], for the first length files.</summary>
        void GetFileHashes(int length,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] files,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] HashBytes[] results);

        void Stop();
    }
}
