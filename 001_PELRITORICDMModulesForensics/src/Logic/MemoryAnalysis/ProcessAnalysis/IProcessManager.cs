/*
 * Gathers running-process info keyed by string, then enriches the report's process entities. One
 * method adds loaded modules and owner; the other takes the keyed info together with the report
 * list and a dictionary of entities. WorkingSetFactor is a settable double.
 */
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis
{
    public interface IProcessManager
    {
        IDictionary<string, ProcessInfo> GetProcessesInfo();

        void FillProcessLoadedModulesAndOwner(
            IEnumerable<MemoryAnalysisProcessEntity> reportProcessList);

        void FillProcessWithExtraInfo(
            IDictionary<string, ProcessInfo> processInfo,
            IEnumerable<MemoryAnalysisProcessEntity> reportProcessList,
            IDictionary<string, MemoryAnalysisProcessEntity> processesDict);

        double WorkingSetFactor { get; set; }
    }
}
