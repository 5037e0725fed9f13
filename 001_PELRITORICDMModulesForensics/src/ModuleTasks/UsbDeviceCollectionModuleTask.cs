using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.Registry;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// The USB storage devices in the registry, each with its first connection from the setupapi
    /// lines that the SetupFile command reads; only the request's timeout is used.
    /// </summary>
    public class UsbDeviceCollectionModuleTask : IICDMModuleTask
    {
        private EnvironmentManager m_env;
        public UsbDeviceCollectionModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        public JToken ExecuteTask(JToken json)
        {
            RegistryKeyCollectionTaskRequest request = json.ToObject<RegistryKeyCollectionTaskRequest>();

            using (ICommand command = new SetupFileCommand(m_env))
            {
                SetupFileResponse setupFile = (SetupFileResponse)command.Execute(new SetupFileRequest());

                UsbDeviceCollectionTaskResponse moduleResponse = new UsbDeviceCollectionTaskResponse()
                {
                    UsbDeviceResults = RegistryCollectionHelper.GetUsbDeviceCollection(request, setupFile.AllFileLines)
                };

                return JToken.FromObject(moduleResponse);
            }
        }

        public void Dispose()
        {
        }
    }
}
