/*
 * Per-process record for memory analysis that implements IAnalysable. It gathers process identity,
 * main-module metadata, a YARA result, loaded modules, ranking data and package data as mutable
 * properties. The parameterless constructor sets RankLevel to NoLevel. The six-argument
 * constructor leaves RankLevel at default(AnalysisRankLevel), which need not be NoLevel. Both
 * constructors create an empty AnalysisMatchingProcessesNames set, and neither creates
 * LoadedModules, so LoadedModules stays null until assigned.
 */
using System;
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData
{
    public class MemoryAnalysisProcessEntity : IAnalysable
    {
        public MemoryAnalysisProcessEntity()
        {
            RankLevel = AnalysisRankLevel.NoLevel;
            AnalysisMatchingProcessesNames = new HashSet<AnalysisProcessName>();
        }

        /// <summary>
        /// Stores the six values exactly as given; WorkingSetSize stays an unparsed string.
        /// </summary>
        public MemoryAnalysisProcessEntity(string procName, string pid, string ppid, string cmdline, string executablepath, string workingSetSize)
        {
            ProcessName = procName;
            PID = pid;
            PPID = ppid;
            CMDLine = cmdline;
            ExecutablePath = executablepath;
            WorkingSetSize = workingSetSize;
            AnalysisMatchingProcessesNames = new HashSet<AnalysisProcessName>();
        }

        public string ProcessName { get; set; }

        public string PID { get; set; }

        public string PPID { get; set; }

        public string CMDLine { get; set; }

        public string ExecutablePath { get; set; }

        public string MainModuleCompany { get; set; }
        
        public string MainModuleFileVersion { get; set; }

        public string MainModuleDescription { get; set; }

        public string MainModuleProduct { get; set; }

        /// <summary>
        /// The setter is private, so outside code can supply this value only through the
        /// six-argument constructor.
        /// </summary>
        public string WorkingSetSize { get; private set; }

        public MemoryAnalysisYaraResult YaraResult { get; set; }

        public HashSet<string> LoadedModules { get; set; }

        public string Owner { get; set; }

        public DateTime? ExecutionTime { get; set; }

        public AnalysisRankLevel RankLevel { get; set; }

        public HashSet<AnalysisProcessName> AnalysisMatchingProcessesNames { get; set; }

        public string AnalysisModule { get; set; }

        public string CreatorOrChildPID { get; set; }

        public bool IsCreator { get; set; }

        public DateTime? StartTime { get; set; }
        
        public string PackageName { get; set; }

        public string PackageFullName { get; set; }

        public int SessionID { get; set; }

        public string PPID_Name { get; set; }
    }
}
