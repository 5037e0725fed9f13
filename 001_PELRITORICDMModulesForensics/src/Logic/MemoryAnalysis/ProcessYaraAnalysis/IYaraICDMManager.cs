/*
 * Runs YARA analysis over processes looked up by PID string and returns the matching entities;
 * owners dispose it after use. Single-process analysis takes a working-set total as a long, and
 * batch analysis takes a working-set size in megabytes as a ushort. Raw YARA output lines fill a
 * process entity, with success returned as a bool.
 */
using System;
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis
{
    public interface IYaraICDMManager : IDisposable
    {
        IEnumerable<MemoryAnalysisProcessEntity> GetYara(IDictionary<string, MemoryAnalysisProcessEntity> processesByPID);

        IEnumerable<MemoryAnalysisProcessEntity> AnalyzeProcesses(IEnumerable<string> processIDs, IDictionary<string, MemoryAnalysisProcessEntity> processesByPID, ushort workingSetMb);

        bool TryFillYaraResult(MemoryAnalysisProcessEntity currentProcess, string[] yaraOutputDbRules);

        MemoryAnalysisProcessEntity GetYaraResultForProcess(string lvlProcessID, IDictionary<string, MemoryAnalysisProcessEntity> processesByPID, long workingSetTotal);
    }
}
