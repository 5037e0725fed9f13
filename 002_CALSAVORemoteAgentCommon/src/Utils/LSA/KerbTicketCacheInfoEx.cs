using System;
using System.Runtime.InteropServices;

namespace CALSAVO.RemoteAgent.Common.Utils.LSA
{
    /// <summary>
    /// One entry of an LSA Kerberos ticket cache (KERB_TICKET_CACHE_INFO_EX); times are FILETIMEs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KERB_TICKET_CACHE_INFO_EX
    {
        public LSA_STRING_OUT ClientName;
        public LSA_STRING_OUT ClientRealm;
        public LSA_STRING_OUT ServerName;
        public LSA_STRING_OUT ServerRealm;
        public long StartTime;
        public long EndTime;
        public long RenewTime;
        public int EncryptionType;
        public uint TicketFlags;
    }

    /// <summary>
    /// An LSA_UNICODE_STRING as LSA returns it: lengths in bytes and a pointer to the characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_STRING_OUT
    {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;

        public string PtrToString()
        {
            return Buffer == IntPtr.Zero ? null : Marshal.PtrToStringUni(Buffer, Length / 2);
        }
    }
}
