/*
 * Decodes the NTFS data run list of a non-resident attribute in an MFT record into absolute byte
 * offsets and run lengths. The constructor locates the list and reads its first header byte.
 * GetList then alternates GetClusters and MoveNext, appending each non-sparse run's cluster count
 * and byte offset to MftData's two parallel lists, until a zero header byte ends the list. The
 * byte offset accumulates across runs because each run's offset is stored relative to the previous
 * run.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public class DataRunListHelper
    {
        /// <summary>
        /// Four-byte scratch buffers that receive the shorter length and offset fields so
        /// BitConverter can read them as 32-bit values.
        /// </summary>
        private readonly byte[] m_runLengthComplt = new byte[4];
        private readonly byte[] m_runOffsetComplt = new byte[4];

        public int RunlistOffset { get; set; }

        public byte Runlist { get; set; }

        public int RunlistLowNibble { get; set; }

        public int RunlistHighNibble { get; set; }

        public uint RunLength { get; set; }

        public ulong OffsetBytesMft { get; set; }

        public bool IsSparse { get; set; }

        /// <summary>
        /// Fill patterns for the upper bytes of the offset buffer: zeros for a positive offset,
        /// 0xFF for a negative one, which sign-extends it in two's complement.
        /// </summary>
        private static readonly byte[] s_arrayPositives = new byte[4];
        private static readonly byte[] s_arrayNegatives = new byte[4] { 0xFF, 0xFF, 0xFF, 0xFF };

        public DataRunListHelper(MftEntry recordActual)
        {
            // Bytes 32-33 of a non-resident attribute header hold the run list's offset from the
            // attribute start, so this points at the first run header byte.
            RunlistOffset = recordActual.OffsetToAttribute + BitConverter.ToInt16(recordActual.RawRecord, recordActual.OffsetToAttribute + 32);
            Runlist = recordActual.RawRecord[RunlistOffset];
            // For a header byte of 0x21 the low nibble gives 1 length byte and the high nibble
            // gives 2 offset bytes.
            RunlistLowNibble = (byte)(Runlist & 0xf);
            RunlistHighNibble = (byte)((Runlist & 0xf0) >> 4);
            OffsetBytesMft = 0;
            // A header with no offset bytes marks a sparse run, which has no location on disk and
            // is not recorded.
            IsSparse = (RunlistHighNibble == 0);
        }

        public void GetList(MftEntry recordActual, MftData mftData)
        {
            // Caps the loop at the record length so that a list with no terminating zero byte
            // still ends.
            int runlistCounter = recordActual.RawRecord.Length;
            while (Runlist != 0 && runlistCounter-- > 0)
            {
                GetClusters(recordActual, mftData);

                if (!IsSparse)
                {
                    mftData.DataRunLength.Add(RunLength);
                    mftData.DataOffest.Add(OffsetBytesMft);
                }
                // GetClusters has already moved RunlistOffset past this run, so this reads the
                // next run's header byte.
                MoveNext(recordActual.RawRecord[RunlistOffset]);
            }
        }

        public void GetClusters(MftEntry recordActual, MftData mftData)
        {
            if (!IsSparse)
            {
                Array.Copy(s_arrayPositives, m_runLengthComplt, 4);
                byte[] arrayRunLength = new byte[RunlistLowNibble];
                Array.Copy(recordActual.RawRecord, (RunlistOffset + 1), arrayRunLength, 0, RunlistLowNibble);
                Array.Copy(arrayRunLength, m_runLengthComplt, RunlistLowNibble);
                RunLength = BitConverter.ToUInt32(m_runLengthComplt, 0);

                byte[] arrayOffSet = new byte[RunlistHighNibble];
                Array.Copy(recordActual.RawRecord, RunlistOffset + 1 + RunlistLowNibble, arrayOffSet, 0, RunlistHighNibble);
                // The top bit of the last, most significant offset byte is the sign; a one-byte
                // offset 0xF0 widens to F0 FF FF FF in little-endian order, which reads as -16
                // clusters.
                if (arrayOffSet[RunlistHighNibble - 1] > 0x7F)
                {
                    Array.Copy(s_arrayNegatives, m_runOffsetComplt, 4);
                    Array.Copy(arrayOffSet, m_runOffsetComplt, RunlistHighNibble);
                    int runOffset = BitConverter.ToInt32(m_runOffsetComplt, 0);
                    // The negative value cast to ulong wraps in the default unchecked context, so
                    // the addition moves the position back from the previous run.
                    OffsetBytesMft += (ulong)runOffset * mftData.BytesPerSector * mftData.SectorsPerCluster;
                }
                else
                {
                    Array.Copy(s_arrayPositives, m_runOffsetComplt, 4);
                    Array.Copy(arrayOffSet, m_runOffsetComplt, RunlistHighNibble);
                    uint runOffset = BitConverter.ToUInt32(m_runOffsetComplt, 0);
                    OffsetBytesMft += (ulong)runOffset * mftData.BytesPerSector * mftData.SectorsPerCluster;
                }
            }

            // Skips the header, length and offset bytes; for header 0x21 that is 1+1+2 = 4 bytes,
            // and a sparse run is stepped over the same way.
            RunlistOffset = RunlistOffset + 1 + RunlistLowNibble + RunlistHighNibble;
        }

        public void MoveNext(byte newRunlist)
        {
            Runlist = newRunlist;
            RunlistLowNibble = (byte)(Runlist & 0xf);
            RunlistHighNibble = (byte)((Runlist & 0xf0) >> 4);
            IsSparse = (RunlistHighNibble == 0);
        }
    }
}
