namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    /// <summary>
    /// One MFT record, its fixups applied; OffsetToAttribute is where the attribute being read
    /// starts in RawRecord.
    /// </summary>
    public class MftEntry
    {
        public MftEntry(byte[] rawRecord)
        {
            RawRecord = rawRecord;
        }

        public byte[] RawRecord { get; private set; }

        public int OffsetToAttribute { get; set; }
    }
}
