/*
 * Wraps a client-side fragment pipe so callers exchange typed messages instead of byte buffers.
 * Outgoing messages are serialized by a MessageFactory and sent through the pipe. Each byte buffer
 * the pipe raises is deserialized and raised again as MessageReceived. The pipe subscription is
 * made in the constructor, so data can arrive as soon as Connect succeeds, and Dispose removes it
 * before disposing the pipe.
 */
using System;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    public class ClientMessageManager : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly FragmentManager m_clientPipe;
        private MessageFactory m_msgFactory;

        public event EventHandler<MessageArgs> MessageReceived;

        public ClientMessageManager(ClientPipeParams pipeParams, Func<string, Type> getType = null)
        {
            // The optional type resolver is handed to the factory as given.
            m_msgFactory = new MessageFactory(getType);
            m_clientPipe = new ClientFragmentManager(pipeParams);
            m_clientPipe.DataReceived += OnPipeDataReceived;
        }

        public bool Connect()
        {
            // Uses the shared connect timeout constant and returns the pipe's result unchanged.
            return m_clientPipe.Connect(Constants.ClientPipeConnectTimeout);
        }

        public void SendData(MessageBase msg)
        {
            var buffer = m_msgFactory.SerializeMessage(msg);
            m_clientPipe.Send(buffer);
        }

        private void OnPipeDataReceived(object sender, DataReceivedArgs e)
        {
            s_log.Debug("OnPipeDataReceived byteCount[{0}] Deserializing", e.Data.Length);
            var msg = m_msgFactory.DeserializeMessage(e.Data);
            s_log.Debug("OnPipeDataReceived after DeserializeMessage. Message[{0}]", msg);
            // With no subscriber, the deserialized message is logged and then dropped.
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageArgs(msg));
            }
        }

        public void Dispose()
        {
            if (m_clientPipe != null)
            {
                // Unhooking before disposing stops the pipe from calling back into this manager
                // afterwards.
                m_clientPipe.DataReceived -= OnPipeDataReceived;
                m_clientPipe.SafeDispose("m_clientPipe");
            }
        }
    }
}
