/*
 * Server side of an encrypted named-pipe channel. It creates an ECDH P-256 key pair with SHA-256,
 * passes the public key, pipe name and optional user SID to a ServerPipeManager, uses that manager
 * as the base class's pipe stream, and then calls Connect with the client connect timeout.
 */
using System.Security.Cryptography;
using CALSAVO.RemoteAgent.Common.Comm;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public class ServerFragmentManager : FragmentManager
    {
        ServerPipeManager m_srvPipe;

        public ServerFragmentManager(string pipeName, string userSID = null)
        {
            m_cryptAlg = new EcDiffieHellmanAlg
            (
                CngAlgorithm.ECDiffieHellmanP256,
                CngAlgorithm.Sha256);

            byte[] msg = m_cryptAlg.GetEcdhPublicKey();

            m_srvPipe = new ServerPipeManager(pipeName, msg, userSID);

            m_pipeStream = m_srvPipe;

            Connect(Constants.ClientPipeConnectTimeout);
        }

        public void RefreshConnection()
        {
            // Buffered fragments are dropped before the pipe is refreshed, so partial data from
            // the old connection is not mixed into the new one.
            CleanFragmentBuffer();
            m_srvPipe.RefreshConnection();
            Connect(Constants.ClientPipeConnectTimeout);
        }

        public bool IsConnected
        {
            get
            {
                return m_srvPipe.IsConnected;
            }
        }
    }
}
