/*
 * Holds one MFT record's number together with what is needed to copy its data: size, data offset,
 * whether it is resident, and a 1024-byte buffer for resident content.
 */
namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public class CopyData
    {
        private readonly uint m_mMftFrn;

        public uint MftFrn
        {
            get
            {
                return m_mMftFrn;
            }
        }

        public ulong SizeToCopy { get; set; }

        public int DataOffset { get; set; }

        public bool IsResident { get; set; }

        public byte[] ContentResident = new byte[1024];

        public CopyData(uint mftFrn)
        {
            m_mMftFrn = mftFrn;
        }
    }
}
