// Stand-in for the native collector's interop interfaces (CollectorDmNativeNamespace), which the
// collector hands to the forensics module on Windows. Only the members the module calls.
namespace CollectorDmNativeNamespace
{
    /// <summary>Takes the module's framed replies.</summary>
    public interface IICDMCommunicationSend
    {
        void IcdmCommandResponse(string requestId, byte[] data);
    }

    /// <summary>The collector's trace log.</summary>
    public interface ILogging
    {
        void TraceOut(string message, int level);
    }

    /// <summary>The collector's mitigation service; the module calls none of it.</summary>
    public interface IMitigation
    {
    }
}
