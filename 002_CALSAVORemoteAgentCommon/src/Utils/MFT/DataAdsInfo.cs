/*
 * Pairs a name with a size; the constructor sets both and they stay writable afterwards.
 */
namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public class DataAdsInfo
    {
        public string Name { get; set; }

        public ulong Size { get; set; }

        public DataAdsInfo(string name, ulong size)
        {
            Name = name;
            Size = size;
        }
    }
}
