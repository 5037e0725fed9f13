/*
 * Copies everything left in a BinaryReader into one byte array by reading 4096-byte chunks into a
 * MemoryStream until Read returns 0.
 */
using System.IO;
using System.Linq;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class BinaryReaderExtensions
    {
        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            using (var memoryStream = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int read;

                while ((read = reader.Read(buffer, 0, buffer.Length)) != 0)
                {
                    memoryStream.Write(buffer, 0, read);
                }

                // Gives an empty array if the reader is already at its end.
                return memoryStream.ToArray();
            }
        }
    }

}
