using CollectorDmNativeNamespace;

namespace CALSAVO.RemoteAgent.Common.InternalCommunication
{
    /// <summary>
    /// The objects shared between the native collector and the managed modules.
    /// </summary>
    public interface IInternalCommunicationObjectsProvider
    {
        IICDMCommunicationSend InternalCommunicationSender { get; set; }
        ILogging InternalLogger { get; set; }
        IIntercomReceiver MessageReceiver { get; set; }
        IMitigation Mitigation { get; set; }
    }
}
