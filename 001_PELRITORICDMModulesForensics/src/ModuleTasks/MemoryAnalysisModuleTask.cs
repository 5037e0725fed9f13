/*
 * Builds the memory analysis reply for one job. It reads and filters the process list, then
 * enriches the entities through ProcessManager: modules and owner first, then version details and
 * parent names looked up by PID. Last, it hands the PID map to the YARA adapter and wraps the
 * adapter's result as JSON.
 */
using System;
using CALSAVO.RemoteAgent.Common.Utils;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.ModuleTasks
{
    /// <summary>
    /// Lists the running processes, ranks them and scans them with the request's YARA rules.
    /// </summary>
    public class MemoryAnalysisModuleTask : IICDMModuleTask
    {
        private readonly EnvironmentManager m_env;

        public MemoryAnalysisModuleTask(EnvironmentManager env)
        {
            m_env = env;
        }

        public JToken ExecuteTask(JToken json)
        {
            // Only the YARA adapter reads the request.
            MemoryAnalysisTaskRequest moduleRequest = json.ToObject<MemoryAnalysisTaskRequest>();
            var processes = ProcessListHelper.FilterProcesses(ProcessListHelper.GetProcessList());
            // Only null is refused; an empty list goes on and yields an empty scan.
            if (processes == null)
            {
                throw new InvalidOperationException("the process list could not be read");
            }

            IProcessManager processManager = new ProcessManager(m_env);
            processManager.FillProcessLoadedModulesAndOwner(processes);
            // The PID map is built after the first fill and then serves both for parent names and
            // for the YARA scan.
            var processesByPID = CollectionHelper.ToDictionarySafe(processes, p => p.PID);
            processManager.FillProcessWithExtraInfo(processManager.GetProcessesInfo(), processes, processesByPID);
            using (IYaraICDMManager yaraManager = new YaraManagerICDMAdapter(moduleRequest, processManager, m_env))
            {
                // The reply is built inside the using, so GetYara finishes before the adapter is
                // disposed.
                return JToken.FromObject(new MemoryAnalysisTaskResponse { ProcessesInfo = yaraManager.GetYara(processesByPID) });
            }
        }

        public void Dispose()
        {
        }
    }
}
