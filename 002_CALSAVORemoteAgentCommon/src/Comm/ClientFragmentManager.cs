using System;
using System.IO.Pipes;
using System.Security.Cryptography;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    /// <summary>
    /// Client side of the encrypted pipe link, keyed by an ECDH P-256 exchange with SHA-256 as the
    /// key derivation hash.
    /// </summary>
    public class ClientFragmentManager : FragmentManager
    {
        public ClientFragmentManager(ClientPipeParams pipeParams)
        {
            m_cryptAlg = new EcDiffieHellmanAlg(CngAlgorithm.ECDiffieHellmanP256, CngAlgorithm.Sha256);
            m_pipeStream = new ClientPipeManager(pipeParams);
        }

        public override bool Connect(int timeout)
        {
            if (!m_pipeStream.Connect(timeout))
            {
                return false;
            }
            // The server's public key comes first; ours goes back before any data.
            OnBlock(m_pipeStream.Read());
            m_pipeStream.Write(PipeManager.KeyBlock, m_cryptAlg.GetEcdhPublicKey());
            StartReading();
            return true;
        }

        private class ClientPipeManager : PipeManager
        {
            public ClientPipeManager(ClientPipeParams pipeParams)
            {
                m_pipe = new NamedPipeClientStream(pipeParams.Hostname, pipeParams.PipeName, PipeDirection.InOut);
            }

            public override bool Connect(int timeout)
            {
                try
                {
                    ((NamedPipeClientStream)m_pipe).Connect(timeout);
                    return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }
        }
    }
}
