using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using Newtonsoft.Json.Linq;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// A module task that turns its JSON into an agent request, runs it through an agent command and
    /// turns the command's response back into JSON.
    /// </summary>
    public abstract class ICDMForensicsModuleTaskBase : IICDMModuleTask
    {
        protected abstract MessageBase ParseMessage(JToken json);

        protected abstract JToken ParseResponse(ResponseBase commandResponse);

        protected abstract ICommand CreateCommand();

        public JToken ExecuteTask(JToken json)
        {
            MessageBase request = ParseMessage(json);
            using (ICommand command = CreateCommand())
            {
                return ParseResponse(command.Execute(request));
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
