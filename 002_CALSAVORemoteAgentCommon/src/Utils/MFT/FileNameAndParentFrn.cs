/*
 * Immutable link from a file name to its parent's record number and an optional record offset,
 * which PathHelper follows to rebuild paths.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public class FileNameAndParentFrn
    {
        public string Name { get; private set; }
        
        public uint ParentFrn { get; private set; }
        
        public UInt64 RecordOffset { get; private set; }

        public FileNameAndParentFrn(string name, uint parentFrn, UInt64 recordOffset = 0)
        {
            // A null or empty name is rejected, so every stored entry carries a name.
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
            else
            {
                throw new ArgumentException("Invalid argument: null or Length = zero", "name");
            }
            ParentFrn = parentFrn;
            RecordOffset = recordOffset;
        }
    }
}
