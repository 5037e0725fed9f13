using System;
using System.IO;
using System.IO.Pipes;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// One end of a pipe that carries blocks: a 4-byte length, then a kind byte and the payload.
    /// </summary>
    public abstract class PipeManager : IDisposable
    {
        public const byte KeyBlock = 0;
        public const byte FragmentBlock = 1;
        public const byte LastFragmentBlock = 2;
        private readonly object m_writeLock = new object();
        protected PipeStream m_pipe;

        /// <summary>
        /// Waits up to timeout milliseconds for the other end.
        /// </summary>
        public abstract bool Connect(int timeout);

        public void Write(byte kind, byte[] payload)
        {
            byte[] block = new byte[5 + payload.Length];
            BitConverter.GetBytes(payload.Length + 1).CopyTo(block, 0);
            block[4] = kind;
            payload.CopyTo(block, 5);
            lock (m_writeLock)
            {
                m_pipe.Write(block, 0, block.Length);
                m_pipe.Flush();
            }
        }

        /// <summary>
        /// The next block, kind byte first, or null once the other end has gone or the pipe is disposed.
        /// </summary>
        public virtual byte[] Read()
        {
            try
            {
                byte[] length = ReadExactly(4);
                return length == null ? null : ReadExactly(BitConverter.ToInt32(length, 0));
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = m_pipe.Read(buffer, read, count - read)) == 0)
                {
                    return null;
                }
            }
            return buffer;
        }

        public virtual void Dispose()
        {
            m_pipe.SafeDispose("m_pipe");
        }
    }
}
