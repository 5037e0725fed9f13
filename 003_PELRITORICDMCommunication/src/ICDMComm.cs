/*
 * Relays JSON message events from an IIntercomReceiver to its own subscribers, and sends replies
 * through a native sender. On construction it subscribes to the receiver's event and re-raises
 * each event unchanged. SendMessage turns an OutgoingMessage into its byte payload and hands it to
 * the sender with the message's request ID.
 */
using System;
using CALSAVO.RemoteAgent.Common.InternalCommunication;

namespace PELRITOR.ICDM.Communication
{
    //*******************************************************************************************************
    public class ICDMComm : IICDMComm
    {
        private CollectorDmNativeNamespace.IICDMCommunicationSend m_Sender;
        private IIntercomReceiver m_Receiver;
        public ICDMComm(CollectorDmNativeNamespace.IICDMCommunicationSend internalCommunicationSender, IIntercomReceiver messageReceiver)
        {
            
            m_Sender = internalCommunicationSender;
            m_Receiver = messageReceiver;
            // The subscription is made at construction, so events are relayed from then on; a null
            // messageReceiver makes this line throw.
            m_Receiver.OnJsonMessageArrived += OnInternalJsonMessageArrived;
        }

        //---------------------------------------------------------------------------------------------------
        public event EventHandler<JsonMessageReceivedEventArgs> OnJsonMessageArrived;

        //---------------------------------------------------------------------------------------------------
        private void OnInternalJsonMessageArrived(object sender, JsonMessageReceivedEventArgs e)
        {
            // The receiver's original sender object is passed on, not this instance; if nothing is
            // subscribed, the event is dropped.
            OnJsonMessageArrived?.Invoke(sender, e);
        }

        //---------------------------------------------------------------------------------------------------
        public void SendMessage(OutgoingMessage msg)
        {
            byte[] b = msg.GetCompressedData(); 

           
            // The request ID travels as a separate argument; it is not part of the payload bytes.
            m_Sender.IcdmCommandResponse(msg.RequestID, b);
        }

        //---------------------------------------------------------------------------------------------------
        public void Dispose()
        {
           
        }
    }
}
