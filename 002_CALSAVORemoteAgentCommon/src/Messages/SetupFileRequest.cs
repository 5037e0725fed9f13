namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Asks for the setupapi device log; it takes no parameters.
    /// </summary>
    public class SetupFileRequest : MessageBase
    {
    }
}
