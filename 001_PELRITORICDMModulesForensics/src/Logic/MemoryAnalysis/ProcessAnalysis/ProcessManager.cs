/*
 * Fills in, in place, the report entities produced by the process list.
 * FillProcessLoadedModulesAndOwner runs one info command per PID. GetProcessesInfo runs the
 * process command once and keys the result by process Id. FillProcessWithExtraInfo then matches
 * that result, and the caller's PID dictionary, against each entity's PID and PPID. The caller has
 * to build both dictionaries before the last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    /// <summary>
    /// Adds to the listed processes what the running system tells of them: their loaded modules
    /// and owner, their main module's version details and start time, and their parent's name.
    /// </summary>
    public class ProcessManager : IProcessManager
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly EnvironmentManager m_env;

        public ProcessManager(EnvironmentManager env)
        {
            m_env = env;
        }

        public double WorkingSetFactor { get; set; } = 1;

        public IDictionary<string, ProcessInfo> GetProcessesInfo()
        {
            using (var command = new ProcessManagerCommand())
            {
                // The result is keyed by Id so that FillProcessWithExtraInfo can look it up by
                // entity.PID. The command is disposed before the dictionary is used.
                return CollectionHelper.ToDictionarySafe(((ProcessManagerResponse)command.Execute(new ProcessManagerRequest())).Processes, p => p.Id);
            }
        }

        /// <summary>
        /// A process that cannot be opened keeps LoadedModules and Owner null. Owner is the
        /// account of the owner's SID, or the SID when it names no account.
        /// </summary>
        public void FillProcessLoadedModulesAndOwner(IEnumerable<MemoryAnalysisProcessEntity> reportProcessList)
        {
            foreach (var entity in reportProcessList)
            {
                try
                {
                    // A fresh command per process sits inside the try, so a process that fails is
                    // logged and skipped while the loop goes on.
                    using (var command = new ProcessInfoHandlerManagerCommand(m_env))
                    {
                        var info = (ProcessInfoManagerResponse)command.Execute(new ProcessInfoHandlerRequest { Command = ProcessInfoHandlerCommandsEnum.FillInfo, PID = entity.PID });
                        // If info.LoadedModules is null, the HashSet constructor throws before
                        // anything is assigned, leaving both fields unset. The case-insensitive
                        // set merges paths that differ only in case.
                        entity.LoadedModules = new HashSet<string>(info.LoadedModules, StringComparer.OrdinalIgnoreCase);
                        entity.Owner = MemoryAnalysisHelper.TranslateSIDToCN(info.OwnerSID) ?? info.OwnerSID;
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged at Debug level only.
                    s_log.Debug("FillProcessLoadedModulesAndOwner::pid[{0}]::{1}", entity.PID, e.Message);
                }
            }
        }

        public void FillProcessWithExtraInfo(IDictionary<string, ProcessInfo> processInfo, IEnumerable<MemoryAnalysisProcessEntity> reportProcessList, IDictionary<string, MemoryAnalysisProcessEntity> processesDict)
        {
            foreach (var entity in reportProcessList)
            {
                ProcessInfo info;
                // A PID that GetProcessesInfo did not return keeps its version fields as they
                // were.
                if (processInfo.TryGetValue(entity.PID, out info))
                {
                    entity.MainModuleCompany = info.Company;
                    entity.MainModuleFileVersion = info.FileVersion;
                    entity.MainModuleDescription = info.Description;
                    entity.MainModuleProduct = info.Product;
                    entity.SessionID = info.SessionID;
                    // A default DateTime means no start time was read. Both StartTime and
                    // ExecutionTime then keep their earlier values.
                    if (info.StartTime != default(DateTime))
                    {
                        entity.StartTime = entity.ExecutionTime = info.StartTime;
                    }
                }
                MemoryAnalysisProcessEntity parent;
                // A null PPID is skipped because Dictionary throws on a null key. A parent missing
                // from the report list leaves PPID_Name unchanged.
                if (entity.PPID != null && processesDict.TryGetValue(entity.PPID, out parent))
                {
                    entity.PPID_Name = parent.ProcessName;
                }
            }
        }
    }
}
