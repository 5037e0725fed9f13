using System;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// One agent operation: takes a request message and answers a response.
    /// </summary>
    public interface ICommand : IDisposable
    {
        ResponseBase Execute(MessageBase msg);
    }
}
