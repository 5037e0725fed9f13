using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// The server end of the pipe, one client at a time; each client is sent the local public key
    /// as soon as it connects.
    /// </summary>
    public class ServerPipeManager : PipeManager
    {
        private readonly byte[] m_localPublicKey;
        private readonly ManualResetEvent m_connected = new ManualResetEvent(false);
        private int m_connection;
        private Task m_waitForClient;
        private volatile bool m_disposed;

        public ServerPipeManager(string pipeName, byte[] localPublicKey, string userSID)
        {
            m_localPublicKey = localPublicKey;
            // Mono cannot put an ACL on a pipe, so the user's ACL is made on Windows only.
            PipeSecurity pipeSecurity = userSID != null && Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeHelper.GetPipeSecurity(userSID) : null;
            m_pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity);
        }

        public bool IsConnected
        {
            get
            {
                return m_connected.WaitOne(0);
            }
        }

        /// <summary>
        /// A wait that times out stays pending, and the next call goes on with it.
        /// </summary>
        public override bool Connect(int timeout)
        {
            if (m_waitForClient == null)
            {
                m_waitForClient = ((NamedPipeServerStream)m_pipe).WaitForConnectionAsync();
            }
            if (!m_waitForClient.Wait(timeout))
            {
                return false;
            }
            m_waitForClient = null;
            Write(KeyBlock, m_localPublicKey);
            lock (m_connected)
            {
                m_connection++;
                m_connected.Set();
            }
            return true;
        }

        /// <summary>
        /// Drops the current client, if there is one; Connect then waits for the next.
        /// </summary>
        public void RefreshConnection()
        {
            m_connected.Reset();
            if (m_waitForClient == null)
            {
                ((NamedPipeServerStream)m_pipe).Disconnect();
            }
        }

        /// <summary>
        /// Between clients the read waits until Connect brings the next one.
        /// </summary>
        public override byte[] Read()
        {
            while (m_connected.WaitOne() && !m_disposed)
            {
                int connection = m_connection;
                byte[] block = base.Read();
                if (block != null)
                {
                    return block;
                }
                lock (m_connected)
                {
                    if (connection == m_connection)
                    {
                        m_connected.Reset();
                    }
                }
            }
            return null;
        }

        public override void Dispose()
        {
            m_disposed = true;
            m_connected.Set();
            base.Dispose();
        }
    }
}
