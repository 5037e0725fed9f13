using System.Linq;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Runs a WMI query; the response's messages are null when the query failed.
    /// </summary>
    public class WmiCommand : ICommand
    {
        public ResponseBase Execute(MessageBase msg)
        {
            var req = (WmiRequest)msg;
            string fieldsStr = req.SelectAll ? "*" : string.Join(",", req.Fields.Select(t => t.Name));
            return new WmiResponse { messages = WmiQuery.GetWmiQueryResults(req.Namespace, fieldsStr, req.From, req.Fields) };
        }

        public void Dispose()
        {
        }
    }
}
