using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    /// <summary>
    /// Adds to the listed processes what the running system tells of them: their loaded modules,
    /// their main module's version details and start time, and their parent's name.
    /// </summary>
    public class ProcessManager : IProcessManager
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public double WorkingSetFactor { get; set; } = 1;

        public IDictionary<string, ProcessInfo> GetProcessesInfo()
        {
            using (var command = new ProcessManagerCommand())
            {
                return CollectionHelper.ToDictionarySafe(((ProcessManagerResponse)command.Execute(new ProcessManagerRequest())).Processes, p => p.Id);
            }
        }

        /// <summary>
        /// A process that cannot be opened keeps LoadedModules null. No owner is filled: nothing
        /// here can tell a process's owner off Windows.
        /// </summary>
        public void FillProcessLoadedModulesAndOwner(IEnumerable<MemoryAnalysisProcessEntity> reportProcessList)
        {
            foreach (var entity in reportProcessList)
            {
                try
                {
                    using (Process process = Process.GetProcessById(int.Parse(entity.PID)))
                    {
                        entity.LoadedModules = new HashSet<string>(process.Modules.Cast<ProcessModule>().Select(m => m.FileName), StringComparer.OrdinalIgnoreCase);
                    }
                }
                catch (Exception e)
                {
                    s_log.Debug("FillProcessLoadedModulesAndOwner::pid[{0}]::{1}", entity.PID, e.Message);
                }
            }
        }

        public void FillProcessWithExtraInfo(IDictionary<string, ProcessInfo> processInfo, IEnumerable<MemoryAnalysisProcessEntity> reportProcessList, IDictionary<string, MemoryAnalysisProcessEntity> processesDict)
        {
            foreach (var entity in reportProcessList)
            {
                ProcessInfo info;
                if (processInfo.TryGetValue(entity.PID, out info))
                {
                    entity.MainModuleCompany = info.Company;
                    entity.MainModuleFileVersion = info.FileVersion;
                    entity.MainModuleDescription = info.Description;
                    entity.MainModuleProduct = info.Product;
                    entity.SessionID = info.SessionID;
                    if (info.StartTime != default(DateTime))
                    {
                        entity.StartTime = entity.ExecutionTime = info.StartTime;
                    }
                }
                MemoryAnalysisProcessEntity parent;
                if (entity.PPID != null && processesDict.TryGetValue(entity.PPID, out parent))
                {
                    entity.PPID_Name = parent.ProcessName;
                }
            }
        }
    }
}
