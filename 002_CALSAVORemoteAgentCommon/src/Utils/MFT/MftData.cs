/*
 * Shared state for reading the MFT: the volume's sector and cluster sizes, a map from a record
 * number to its child record numbers, and parallel lists of run lengths and byte offsets that
 * DataRunListHelper.GetList fills in the same order.
 */
using System.Collections.Generic;

namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public class MftData
    {
        public uint BytesPerSector
        {
            get;
            set;
        }

        public uint SectorsPerCluster
        {
            get;
            set;
        }

        public Dictionary<uint, List<uint>> DicRecordsChildes
        {
            get;
            set;
        }

        public List<uint> DataRunLength
        {
            get;
            set;
        }

        public List<ulong> DataOffest
        {
            get;
            set;
        }

        public MftData()
        {
            DataOffest = new List<ulong>();
            DataRunLength = new List<uint>();
            DicRecordsChildes = new Dictionary<uint, List<uint>>();
        }
    }
}
