using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// Sends data over m_pipeStream in fragments, each encrypted with AES under the key agreed by
    /// m_cryptAlg, and raises DataReceived once all fragments of a message have arrived.
    /// </summary>
    public abstract class FragmentManager : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // Plain bytes in one fragment at most.
        private const int FragmentSize = 64 * 1024;
        protected EcDiffieHellmanAlg m_cryptAlg;
        protected PipeManager m_pipeStream;
        private readonly object m_sendLock = new object();
        private readonly MemoryStream m_fragmentBuffer = new MemoryStream();
        private byte[] m_key;
        private readonly ManualResetEvent m_keyReceived = new ManualResetEvent(false);
        private Thread m_readThread;

        public event EventHandler<DataReceivedArgs> DataReceived;

        /// <summary>
        /// Starts the reading thread, which takes the other end's public key when it connects, and
        /// returns once that key is in, so that data may be sent at once.
        /// </summary>
        public virtual bool Connect(int timeout)
        {
            m_keyReceived.Reset();
            StartReading();
            return m_pipeStream.Connect(timeout) && m_keyReceived.WaitOne(timeout);
        }

        public void Send(byte[] data)
        {
            // One message's fragments are written together, so two senders cannot interleave them.
            lock (m_sendLock)
            {
                for (int offset = 0; ; offset += FragmentSize)
                {
                    int count = Math.Min(FragmentSize, data.Length - offset);
                    bool last = offset + count == data.Length;
                    m_pipeStream.Write(last ? PipeManager.LastFragmentBlock : PipeManager.FragmentBlock, Encrypt(data, offset, count));
                    if (last)
                    {
                        break;
                    }
                }
            }
        }

        protected void CleanFragmentBuffer()
        {
            m_fragmentBuffer.SetLength(0);
        }

        protected void StartReading()
        {
            if (m_readThread == null)
            {
                m_readThread = new Thread(ReadLoop) { IsBackground = true, Name = GetType().Name };
                m_readThread.Start();
            }
        }

        private void ReadLoop()
        {
            byte[] block;
            while ((block = m_pipeStream.Read()) != null)
            {
                try
                {
                    OnBlock(block);
                }
                catch (Exception e)
                {
                    s_log.Error(e, "OnBlock failed, kind[{0}] byteCount[{1}]", block[0], block.Length);
                }
            }
        }

        protected void OnBlock(byte[] block)
        {
            byte[] payload = block.Skip(1).ToArray();
            if (block[0] == PipeManager.KeyBlock)
            {
                m_key = m_cryptAlg.DeriveKeyMaterial(payload);
                m_keyReceived.Set();
                return;
            }
            byte[] fragment = Decrypt(payload);
            m_fragmentBuffer.Write(fragment, 0, fragment.Length);
            if (block[0] == PipeManager.LastFragmentBlock)
            {
                byte[] data = m_fragmentBuffer.ToArray();
                CleanFragmentBuffer();
                DataReceived?.Invoke(this, new DataReceivedArgs(data));
            }
        }

        // AES-CBC with a fresh IV ahead of the cipher text.
        private byte[] Encrypt(byte[] data, int offset, int count)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return aes.IV.Concat(encryptor.TransformFinalBlock(data, offset, count)).ToArray();
                }
            }
        }

        private byte[] Decrypt(byte[] payload)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_key;
                aes.IV = payload.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(payload, 16, payload.Length - 16);
                }
            }
        }

        public virtual void Dispose()
        {
            m_pipeStream.SafeDispose("m_pipeStream");
        }
    }
}
