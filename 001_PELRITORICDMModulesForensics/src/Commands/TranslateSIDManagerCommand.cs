using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Resolves a SID to its account name; a SID that names no account answers null.
    /// </summary>
    public class TranslateSIDManagerCommand : ICommand
    {
        public ResponseBase Execute(MessageBase msg)
        {
            var req = (TranslateSIDLocalRequest)msg;
            return new TranslateSIDLocalResponse { SamAccount = MemoryAnalysisHelper.TranslateSIDToCN(req.SecurityIdentifier) };
        }

        public void Dispose()
        {
        }
    }
}
