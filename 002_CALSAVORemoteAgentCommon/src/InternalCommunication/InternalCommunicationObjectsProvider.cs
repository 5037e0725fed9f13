/*
 * Plain holder for the sender, logger, receiver and mitigation objects used for internal
 * communication. Every property is settable and starts out null.
 */
using CollectorDmNativeNamespace;

namespace CALSAVO.RemoteAgent.Common.InternalCommunication
{
    public class InternalCommunicationObjectsProvider : IInternalCommunicationObjectsProvider
    {
        public IICDMCommunicationSend InternalCommunicationSender { get; set; }
        public ILogging InternalLogger { get; set; }
        public IIntercomReceiver MessageReceiver { get; set; }
        public IMitigation Mitigation { get; set; }
    }
}
