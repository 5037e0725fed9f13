/*
 * Encodes text as UTF-8 and writes it through GZip into memory; objects are turned into JSON
 * first, and Unzip reverses the text path by decompressing and decoding UTF-8.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace CALSAVO.RemoteAgent.Common.Serialization
{
    /// <summary>
    /// GZip compression of UTF-8 text; objects are compressed as their JSON.
    /// </summary>
    public static class ByteCompress
    {
        public static byte[] Zip(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs after the GZip stream is closed, which writes its last block and
                // footer; a closed MemoryStream still allows ToArray.
                return output.ToArray();
            }
        }

        public static byte[] Zip(object obj)
        {
            return Zip(JsonConvert.SerializeObject(obj));
        }

        public static string Unzip(byte[] bytes)
        {
            using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
