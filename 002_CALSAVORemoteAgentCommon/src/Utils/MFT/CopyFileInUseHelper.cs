/*
 * Reads the NTFS volume raw instead of opening the file: the boot sector gives sector, cluster and
 * record sizes and where $MFT starts, then $MFT's own content is loaded whole. Every in-use
 * record's first non-DOS name is indexed by record number with its parent record and position in
 * the table. A record is chosen by matching the last path part and passing PathHelper's ancestry
 * check, and its data is written to the target. Every record read from disk or from the table gets
 * its sector fixups restored before any field is parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StandIns;

namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    /// <summary>
    /// Copies a file that cannot be opened by reading it from its volume: the MFT's records give
    /// the file's record by its path, and that record's unnamed $DATA attribute gives its content
    /// (resident, or in the clusters of its data runs).
    /// </summary>
    public static class CopyFileInUseHelper
    {
        private const uint FILE_SIGNATURE = 0x454C4946; // "FILE"
        /// <summary>
        /// Attribute type codes: $FILE_NAME is 0x30, $DATA is 0x80, and a type of all ones ends a
        /// record's attribute list.
        /// </summary>
        private const uint ATTRIBUTE_FILE_NAME = 0x30;
        private const uint ATTRIBUTE_DATA = 0x80;
        private const uint ATTRIBUTE_END = 0xFFFFFFFF;
        /// <summary>
        /// In NTFS, record 5 is the root directory.
        /// </summary>
        private const uint ROOT_FRN = 5;
        /// <summary>
        /// Namespace value of short 8.3 names, which the scan skips in favour of the long name.
        /// </summary>
        private const byte DOS_NAMESPACE = 2;

        /// <summary>
        /// Returns true once toPath is written, and false when no indexed name and ancestry match;
        /// read errors are not caught here.
        /// </summary>
        public static bool CopyFileInUse(string fromPath, string toPath)
        {
            string pathInVolume;
            using (Stream volume = RawVolume.Open(fromPath, out pathInVolume))
            {
                // The first 512 bytes are the boot sector: bytes per sector at 0x0B, sectors per
                // cluster at 0x0D, $MFT's starting cluster at 0x30.
                byte[] boot = Read(volume, 0, 512);
                var mftData = new MftData { BytesPerSector = BitConverter.ToUInt16(boot, 0x0B), SectorsPerCluster = boot[0x0D] };
                // For example, 512 bytes per sector times 8 sectors gives 4096-byte clusters.
                long clusterSize = mftData.BytesPerSector * mftData.SectorsPerCluster;
                // The byte at 0x40 is signed: a positive value counts clusters per record, while
                // -n means 2^n bytes, so 0xF6 (-10) gives 1024-byte records.
                sbyte clustersPerRecord = (sbyte)boot[0x40];
                int recordSize = clustersPerRecord > 0 ? clustersPerRecord * (int)clusterSize : 1 << -clustersPerRecord;

                // Record 0 is $MFT itself: its data is the table of all records.
                MftEntry mftRecord = ReadRecord(Read(volume, BitConverter.ToInt64(boot, 0x30) * clusterSize, recordSize), 0, recordSize, mftData.BytesPerSector);
                // The whole $MFT content sits in one array that both the name scan and the final
                // record lookup index into.
                byte[] mft = ReadData(volume, mftRecord, mftData);

                // The root's record is left out, so that a path built from parents ends below it.
                var names = new Dictionary<uint, FileNameAndParentFrn>();
                // Record numbers are positions in that array; a trailing partial record is not
                // read, e.g. 1024-byte records in a 1,048,576-byte table give numbers 0 to 1023.
                for (uint frn = 0; (frn + 1) * recordSize <= mft.Length; frn++)
                {
                    MftEntry entry = ReadRecord(mft, frn * recordSize, recordSize, mftData.BytesPerSector);
                    // A null entry lacks the FILE signature or has its in-use bit clear, so free
                    // records are skipped.
                    if (entry == null || frn == ROOT_FRN)
                    {
                        continue;
                    }
                    foreach (int attribute in Attributes(entry, ATTRIBUTE_FILE_NAME))
                    {
                        // $FILE_NAME content starts at the offset held at 0x14 of the attribute
                        // header.
                        int content = attribute + BitConverter.ToUInt16(entry.RawRecord, attribute + 0x14);
                        // In that content, 0x41 is the namespace, 0x40 the name length in
                        // characters, 0x42 the UTF-16 name, and the first four bytes the parent's
                        // record number.
                        if (entry.RawRecord[content + 0x41] != DOS_NAMESPACE)
                        {
                            string name = Encoding.Unicode.GetString(entry.RawRecord, content + 0x42, entry.RawRecord[content + 0x40] * 2);
                            // Only the first non-DOS name is kept per record, together with where
                            // the record sits in the table.
                            names[frn] = new FileNameAndParentFrn(name, BitConverter.ToUInt32(entry.RawRecord, content), (ulong)frn * (ulong)recordSize);
                            break;
                        }
                    }
                }

                // The path is split on both separators and rejoined; the case-insensitive set of
                // its parts goes to the ancestry check.
                string[] parts = pathInVolume.Split('\\', '/');
                string path = Path.Combine(parts);
                var splittedPath = new HashSet<string>(parts, StringComparer.OrdinalIgnoreCase);
                // The first record passing both checks is copied, so among several matches
                // enumeration order decides.
                foreach (KeyValuePair<uint, FileNameAndParentFrn> name in names)
                {
                    if (name.Value.Name.Equals(parts.Last(), StringComparison.OrdinalIgnoreCase) && PathHelper.GetFullyQualifiedPath(path, names, name.Key, splittedPath))
                    {
                        // The record is read again from the table at its stored offset, which
                        // restores its fixups afresh.
                        MftEntry file = ReadRecord(mft, (long)name.Value.RecordOffset, recordSize, mftData.BytesPerSector);
                        // A new MftData with the same geometry gets its own run lists instead of
                        // those filled while reading $MFT.
                        File.WriteAllBytes(toPath, ReadData(volume, file, new MftData { BytesPerSector = mftData.BytesPerSector, SectorsPerCluster = mftData.SectorsPerCluster }));
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The record at offset in source with its fixups applied, or null when it is not an MFT record in use.</summary>
        private static MftEntry ReadRecord(byte[] source, long offset, int recordSize, uint bytesPerSector)
        {
            byte[] record = new byte[recordSize];
            // Working on a copy keeps fixups from changing the table, so the same record can be
            // read again.
            Array.Copy(source, offset, record, 0, recordSize);
            // Bit 0 of the flags at 0x16 marks the record in use.
            if (BitConverter.ToUInt32(record, 0) != FILE_SIGNATURE || (BitConverter.ToUInt16(record, 0x16) & 1) == 0)
            {
                return null;
            }
            // The last two bytes of each sector were saved in the update sequence array.
            int usaOffset = BitConverter.ToUInt16(record, 0x04);
            int usaCount = BitConverter.ToUInt16(record, 0x06);
            // Entry 0 holds the sequence number; entry i returns to the end of sector i, e.g. a
            // 1024-byte record with 512-byte sectors has count 3 and restores bytes 510-511 and
            // 1022-1023.
            for (int i = 1; i < usaCount; i++)
            {
                Array.Copy(record, usaOffset + 2 * i, record, i * (int)bytesPerSector - 2, 2);
            }
            return new MftEntry(record);
        }

        /// <summary>The offsets of the record's attributes of the given type.</summary>
        private static IEnumerable<int> Attributes(MftEntry entry, uint type)
        {
            // The first attribute starts at the offset held at 0x14; each attribute header holds
            // its type at 0 and its total length at 4.
            int offset = BitConverter.ToUInt16(entry.RawRecord, 0x14);
            while (offset + 8 <= entry.RawRecord.Length && BitConverter.ToUInt32(entry.RawRecord, offset) != ATTRIBUTE_END)
            {
                if (BitConverter.ToUInt32(entry.RawRecord, offset) == type)
                {
                    yield return offset;
                }
                offset += BitConverter.ToInt32(entry.RawRecord, offset + 4);
            }
        }

        /// <summary>The content of the record's unnamed $DATA attribute.</summary>
        private static byte[] ReadData(Stream volume, MftEntry entry, MftData mftData)
        {
            // Byte 9 of the attribute header is the name length, so 0 picks the unnamed stream;
            // First throws when there is none.
            entry.OffsetToAttribute = Attributes(entry, ATTRIBUTE_DATA).First(a => entry.RawRecord[a + 9] == 0);
            int attribute = entry.OffsetToAttribute;
            // Byte 8 is the non-resident flag; 0 means the content lies inside the record.
            var copyData = new CopyData(0) { IsResident = entry.RawRecord[attribute + 8] == 0 };
            if (copyData.IsResident)
            {
                // Resident attributes hold the content length at 0x10 and the content's offset
                // from the attribute start at 0x14.
                copyData.SizeToCopy = BitConverter.ToUInt32(entry.RawRecord, attribute + 0x10);
                copyData.DataOffset = attribute + BitConverter.ToUInt16(entry.RawRecord, attribute + 0x14);
                Array.Copy(entry.RawRecord, copyData.DataOffset, copyData.ContentResident, 0, (int)copyData.SizeToCopy);
                return copyData.ContentResident.Take((int)copyData.SizeToCopy).ToArray();
            }

            // Non-resident attributes hold the real data size at 0x30, which can be smaller than
            // the clusters allocated.
            copyData.SizeToCopy = BitConverter.ToUInt64(entry.RawRecord, attribute + 0x30);
            // The loop below takes each DataOffest entry as a byte offset in the volume and each
            // DataRunLength entry as a count of clusters.
            new DataRunListHelper(entry).GetList(entry, mftData);
            long clusterSize = mftData.BytesPerSector * mftData.SectorsPerCluster;
            var data = new MemoryStream();
            // Runs are read in order and the loop stops once the real size is reached.
            for (int i = 0; i < mftData.DataOffest.Count && (ulong)data.Length < copyData.SizeToCopy; i++)
            {
                byte[] run = Read(volume, (long)mftData.DataOffest[i], (int)(mftData.DataRunLength[i] * clusterSize));
                data.Write(run, 0, run.Length);
            }
            // Cuts the slack of the last cluster, e.g. 12,288 bytes read from three 4096-byte
            // clusters become a 10,000-byte file.
            data.SetLength((long)copyData.SizeToCopy);
            return data.ToArray();
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so it loops; a zero return before count
        /// bytes throws EndOfStreamException instead of returning a short buffer.
        /// </summary>
        private static byte[] Read(Stream volume, long offset, int count)
        {
            byte[] buffer = new byte[count];
            volume.Seek(offset, SeekOrigin.Begin);
            int read = 0;
            while (read < count)
            {
                int n = volume.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
