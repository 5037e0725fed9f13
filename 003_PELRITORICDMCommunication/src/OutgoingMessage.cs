/*
 * Builds the reply payload in a fixed order: the header, then the big-endian metadata length, then
 * the compressed metadata, then the compressed JSON. The metadata records the compressed JSON
 * length and a version string. The static constructor prepares the header bytes once for all
 * instances.
 */
using System;
using System.Linq;
using System.Text;
using CALSAVO.RemoteAgent.Common.Serialization;


namespace PELRITOR.ICDM.Communication
{
    //*******************************************************************************************************
    public class OutgoingMessage
    {
        private const uint HEADER = 0xAABB;

        private static readonly byte[] s_headerBytes;
        static OutgoingMessage()
        {
            // HEADER is a uint, so GetBytes returns four bytes; after the reversal below on
            // little-endian hosts they read 00 00 AA BB, big-endian as the layout requires.
            s_headerBytes = BitConverter.GetBytes(HEADER);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(s_headerBytes);
        }

       
        public OutgoingMessage(string requestID, string json)
        {
            RequestID = requestID;
            Json = json;
        }

        //---------------------------------------------------------------------------------------------------
        //
        // #1   HEADER (32 bit big endian)
        // #2   Metadata Length	(32 bit big endian) - length of compressed metadata	
        // #3   Metadata (compressed)	        
        // #4   JSON (zip compressed) - [the rest of the bytes]
        //
        
        public string RequestID { get; private set; }

        public string Json { get; private set; }

        //---------------------------------------------------------------------------------------------------
        public byte[] GetCompressedData()
        {
            // The JSON is compressed first because its compressed length must be written into the
            // metadata.
            byte[] zippedJson = ByteCompress.Zip(Json);

            OutgoingMessageMetadata md = new OutgoingMessageMetadata();
            md.CompressedJsonDataLength = zippedJson.Length;

            byte[] zippedMetadata = ByteCompress.Zip(md);

            // For example, compressed metadata of 37 bytes yields 00 00 00 25 after the reversal
            // below.
            byte[] metadataLen = BitConverter.GetBytes((uint)zippedMetadata.Length);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(metadataLen);

            // ToArray builds one new array, so the shared s_headerBytes array is left unchanged.
            return s_headerBytes.Concat(metadataLen).Concat(zippedMetadata).Concat(zippedJson).ToArray();
        }
    }

    //*******************************************************************************************************
    public class OutgoingMessageMetadata
    {
        public const string VERSION = "1";
        public OutgoingMessageMetadata()
        {
            // Each new metadata object carries version "1" unless a caller overwrites it.
            this.Version = VERSION;
        }

        public int CompressedJsonDataLength { get; set; }

        public string Version { get; set; }
       
    }
}
