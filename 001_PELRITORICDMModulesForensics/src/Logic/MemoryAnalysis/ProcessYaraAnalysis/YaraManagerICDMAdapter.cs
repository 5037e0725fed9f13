/*
 * Scans process memory with YARA rules in ranked stages and attaches the parsed matches to each
 * process entity. GetYara groups the PIDs by rank and scans Level1 and Level2 through
 * Parallel.Invoke, then the unranked PIDs, then Level3. Level4 is scanned only when at most one
 * result exists so far, and WScript and Conhost come last. Each stage has its own working-set
 * ceiling and shell-content filter and goes through AnalyzeProcesses and GetYaraResultForProcess.
 * Those run a DB-rules scan and then, via TryFillYaraResult, a behaviour-rules scan. m_checkedPIDs
 * is shared by all stages and threads and records the scanned PIDs, so the unranked pass skips
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Utils.Parallel;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis
{
    public class YaraManagerICDMAdapter : IYaraICDMManager, IDisposable
    {

        readonly IProcessManager m_processManager;
        static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled in GetYaraResultForProcess once a DB scan has run, and read only by the unranked
        /// pass. It is never cleared here, so PIDs scanned in an earlier GetYara call on this
        /// instance stay excluded from that pass.
        /// </summary>
        readonly ConcurrentHashsetCommon<string> m_checkedPIDs;

        readonly MemoryAnalysisYaraCommandAdapter m_yaraManagerWrapper;
        /// <summary>
        /// Shared by every scan; SetOverridenYaraConfigOption may rewrite its TimeoutSeconds.
        /// </summary>
        readonly MemoryAnalysisTaskRequest m_yaraRequestArgs;
        readonly MemoryAnalysisYaraConfig m_yaraConfig;

        readonly EnvironmentManager m_env;

        public YaraManagerICDMAdapter(MemoryAnalysisTaskRequest yaraRequestArgs, IProcessManager processMgr
            , EnvironmentManager env)
        {
            // The rule configuration arrives base64-encoded in the request and drives both the
            // ranking and the command adapter.
            m_yaraConfig = YaraConfigHelper.GetYaraConfigurationFromBase64(yaraRequestArgs.YaraConfigBase64);

            m_yaraManagerWrapper = new MemoryAnalysisYaraCommandAdapter(m_yaraConfig);
            m_checkedPIDs = new ConcurrentHashsetCommon<string>();

            m_env = env;
            m_processManager = processMgr;

            m_yaraRequestArgs = yaraRequestArgs;
        }

        public IEnumerable<MemoryAnalysisProcessEntity> GetYara(IDictionary<string, MemoryAnalysisProcessEntity> processesByPID)
        {
            try
            {
                s_log.Info("Start GetYara");

                // Returns the PIDs grouped by AnalysisRankLevel. Each level indexed below must be
                // present, or the indexer throws and the outer catch makes GetYara return null.
                var organizedPIDs = MemoryAnalysisHelper.ProcessRankingAlgorithm(processesByPID, m_yaraConfig);
                IEnumerable<MemoryAnalysisProcessEntity> yaraObjs1 = new ConcurrentList<MemoryAnalysisProcessEntity>();
                IEnumerable<MemoryAnalysisProcessEntity> yaraObjs2 = new ConcurrentList<MemoryAnalysisProcessEntity>();
                Parallel.Invoke(() =>
                {
                    // Without the override, each stage's ceiling is a fixed megabyte count: 400
                    // here, 100 for Level2, 80 for Level3 and 200 for WScript and Conhost. With
                    // the override, the request's per-level value is used, and AnalyzeProcesses
                    // applies the request's multiplier instead of 1048576.
                    var workingSetMb = !m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                    400 : m_yaraRequestArgs.WorkingSetMulDefaultLv1Bytes;
                    yaraObjs1 = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.Level1], processesByPID
                        , (ushort)(workingSetMb));
                    // The ranked levels get unfiltered shell content. Only the WScript and Conhost
                    // stages use real filters, and only while the request leaves
                    // IsProcessStringsFilterDisabled off.
                    MemoryAnalysisHelper.FillYaraResultsWithShellContent(yaraObjs1, m_env,
                       new FilterShellContentDisabled());
                }, () =>
                {
                    var workingSetMb = !m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                    100 : m_yaraRequestArgs.WorkingSetMulDefaultLv2Bytes;
                    yaraObjs2 = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.Level2], processesByPID
                        , (ushort)(workingSetMb));
                    MemoryAnalysisHelper.FillYaraResultsWithShellContent(yaraObjs2, m_env,
                    new FilterShellContentDisabled());
                }
                );

                // Concat is deferred, so combined is a growing chain of sequences that is walked
                // only by Count below and by the final ToList.
                var combined = yaraObjs1.Concat(yaraObjs2);

                s_log.InfoFormat("Yara Start Scanning no level");

                // This pass picks only the unranked PIDs not yet in m_checkedPIDs and not in
                // NoRisk, so the tiered processes are left to their own passes.
                combined = AnalyzeProcessesNoLevel(processesByPID, organizedPIDs, combined);

                s_log.InfoFormat("Yara End Scanning no level");

                s_log.InfoFormat("Yara Start Scanning Level 3");

                // Level3:
                var workingSetMb2 = !m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                    80 : m_yaraRequestArgs.WorkingSetMulDefaultLv3Bytes;
                var combinedLevel3 = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.Level3], processesByPID, (ushort)workingSetMb2);
                MemoryAnalysisHelper.FillYaraResultsWithShellContent(combinedLevel3, m_env,
                    new FilterShellContentDisabled());
                combined = combined.Concat(combinedLevel3);
                s_log.InfoFormat("Yara End Scanning Level 3");

                // Level4 is a fallback, scanned only when the earlier stages produced at most one
                // entity.
                if (combined.Count() <= 1)
                {
                    s_log.InfoFormat("Yara Scanning no risk");
                    combined = AnalyzeProcessesNoRisk(processesByPID, organizedPIDs, combined);
                }
                var workingSetMbWScript = !m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                    200 : m_yaraRequestArgs.WorkingSetMulDefaultWScriptBytes;

                var wScriptObjs = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.WScript], processesByPID, (ushort)(workingSetMbWScript));
                MemoryAnalysisHelper.FillYaraResultsWithShellContent(wScriptObjs, m_env,
                    !m_yaraRequestArgs.IsProcessStringsFilterDisabled ?
                    (IFilterShellContent)new FilterShellContentWScript() :
                    new FilterShellContentDisabled());
                combined = combined.Concat(wScriptObjs);

                var workingSetMbConhost = !m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                    200 : m_yaraRequestArgs.WorkingSetMulDefaultConHostBytes;
                var cHostObjs = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.Conhost], processesByPID, (ushort)(workingSetMbConhost));
                MemoryAnalysisHelper.FillYaraResultsWithShellContent(cHostObjs, m_env,
                     !m_yaraRequestArgs.IsProcessStringsFilterDisabled ?
                    (IFilterShellContent)new FilterShellContentConhost() :
                    new FilterShellContentDisabled());

                combined = combined.Concat(cHostObjs);
                s_log.InfoFormat("Finished GetYara:: Yara Main");

                // An exception in any stage discards all partial results, and the call returns
                // null.
                return combined.ToList();
            }
            catch (Exception exception)
            {
                s_log.Error("Yara Error", exception);
                return null;
            }
        }

        /// <summary>
        /// Scans every remaining unranked process at a 30 MB ceiling.
        /// </summary>
        IEnumerable<MemoryAnalysisProcessEntity> AnalyzeProcessesNoLevel
            (IDictionary<string, MemoryAnalysisProcessEntity> processesByPID
           , Dictionary<AnalysisRankLevel, List<string>> organizedPIDs
           , IEnumerable<MemoryAnalysisProcessEntity> combined)
        {
            s_log.Debug("adding yaraObjs5");

            // Where is deferred, so the m_checkedPIDs test runs each time AnalyzeProcesses
            // enumerates pidsNoLevel. processesByPID[pid] throws for a PID missing from the
            // dictionary, and GetYara's catch turns that into null.
            var pidsNoLevel = organizedPIDs[AnalysisRankLevel.NoLevel]
            .Where(pid => !m_checkedPIDs.Contains(pid) &&
                !ProcessRankingHelper.NoRisk.Contains(processesByPID[pid].ProcessName));

            // The 30 stays fixed even with the override on, but AnalyzeProcesses then multiplies
            // it by the request's WorkingSetMulDefault instead of 1048576.
            var yaraAnalysisNoLevel = AnalyzeProcesses(pidsNoLevel, processesByPID, 30);

            combined = combined.Concat(yaraAnalysisNoLevel);
            return combined;
        }

        /// <summary>
        /// Appends the Level4 scans, using a fixed 50 before AnalyzeProcesses applies its
        /// multiplier.
        /// </summary>
        IEnumerable<MemoryAnalysisProcessEntity> AnalyzeProcessesNoRisk(IDictionary<string, MemoryAnalysisProcessEntity> processesByPID, Dictionary<AnalysisRankLevel, List<string>> organizedPIDs, IEnumerable<MemoryAnalysisProcessEntity> combined)
        {
            s_log.InfoFormat("Yara Objs4 Initiated: host");

            var combinedLevelYara4 = AnalyzeProcesses(organizedPIDs[AnalysisRankLevel.Level4], processesByPID, 50);
            combined = combined.Concat(combinedLevelYara4);
            return combined;
        }

        /// <summary>
        /// Scans the given PIDs in parallel with a degree of 8 and collects the non-null entities
        /// in a ConcurrentList. The byte ceiling is workingSetMb times 1048576 (or the request's
        /// WorkingSetMulDefault when overriding) times the process manager's WorkingSetFactor. For
        /// example, 400 with a factor of 1 gives 419,430,400 bytes.
        /// </summary>
        public IEnumerable<MemoryAnalysisProcessEntity> AnalyzeProcesses(IEnumerable<string> processIDs, IDictionary<string, MemoryAnalysisProcessEntity> processesByPID, ushort workingSetMb)
        {
            var yaraResults = new ConcurrentList<MemoryAnalysisProcessEntity>();
            s_log.DebugFormat("ProcListCount[{0}] procList[{1}]", processIDs.Count(),
                string.Join(",", processIDs.ToArray()));
            var workingSetTotal = (double)workingSetMb * (double)(m_yaraRequestArgs.IsOverrideYaraWorkingSetConfig ?
                m_yaraRequestArgs.WorkingSetMulDefault : 1048576) * m_processManager.WorkingSetFactor;

            var parallelDegree = 8;
            Parallel.ForEach(processIDs, (pid) =>
            {
                var result = GetYaraResultForProcess(pid, processesByPID, (long)workingSetTotal);
                if (result != null)
                {
                    yaraResults.Add(result);
                }
            }, parallelDegree);
            return yaraResults;
        }

        /// <summary>
        /// Returns null for a non-numeric PID, an unknown PID, a working set above the ceiling, or
        /// a failed result fill. If an exception is thrown, for instance by a WorkingSetSize that
        /// long.Parse rejects, it is logged. The entity is then still returned with YaraResult
        /// cleared, so AnalyzeProcesses keeps it.
        /// </summary>
        public MemoryAnalysisProcessEntity GetYaraResultForProcess(string pID, IDictionary<string, MemoryAnalysisProcessEntity> processesByPID, long workingSetTotal)
        {
            MemoryAnalysisProcessEntity currentProcess = null;
            try
            {
                int npID;
                if (!int.TryParse(pID, out npID))
                {
                    return null;
                }

                if (!processesByPID.TryGetValue(pID, out currentProcess))
                {
                    return null;
                }

                // A process over the ceiling is skipped without being scanned or marked as
                // checked.
                if (long.Parse(currentProcess.WorkingSetSize) > workingSetTotal)
                {
                    s_log.WarnFormat("pid[{2}]::working set is '{0}' > '{1}'", currentProcess.WorkingSetSize, workingSetTotal, pID);
                    return null;
                }

                string[] yaraOutputDbRules = null;
                var matchOptions = new YaraMatchRequestOptions(npID) { IsShowStrings = false, IsShowMetaData = true };

                matchOptions = SetOverridenYaraConfigOption(matchOptions, npID);

                yaraOutputDbRules = m_yaraManagerWrapper.GetYaraMatchingStrings(MemoryAnalysisYaraEnum.GetDBRulesMatches, matchOptions)?.ToArray();

                // Empty or null DB output is only logged here. A null array still reaches
                // TryFillYaraResult, where the foreach over it throws and the fill fails.
                if (yaraOutputDbRules == null || yaraOutputDbRules.Length == 0)
                {
                    s_log.DebugFormat("No Data to Read in file. pid[{0}]", pID);
                }

                // Marked as checked as soon as the DB scan has run, even if the fill fails
                // afterwards.
                m_checkedPIDs.Add(pID);

                if (!TryFillYaraResult(currentProcess, yaraOutputDbRules))
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                s_log.Error(string.Format("error in GetYaraResultForProcess PID:[{0}]", pID), exception);
                if (currentProcess != null)
                {
                    currentProcess.YaraResult = null;
                }
            }


            return currentProcess;
        }

        /// <summary>
        /// With the override off, the caller's options pass through unchanged. With it on, they are
        /// replaced entirely by the request's flags, so the caller's own settings, such as
        /// IsFastMatch for the behaviour scan, do not carry over. A timeout outside 0 to 7200
        /// seconds is reset to 120 and written back into the shared request, so later calls see the
        /// corrected value.
        /// </summary>
        YaraMatchRequestOptions SetOverridenYaraConfigOption(YaraMatchRequestOptions matchOptions, int npID)
        {
            if (m_yaraRequestArgs.IsOverrideYaraConfig)
            {
                if (m_yaraRequestArgs.TimeoutSeconds < 0 || m_yaraRequestArgs.TimeoutSeconds > 2 * 3600)
                {
                    s_log.WarnFormat("Bad argument from server setting to 120 seconds. m_yaraRequestArgs.TimeoutSeconds[{0}]", m_yaraRequestArgs.TimeoutSeconds);
                    m_yaraRequestArgs.TimeoutSeconds = 120;
                }

                matchOptions = new YaraMatchRequestOptions(npID)
                {
                    IsFastMatch = m_yaraRequestArgs.IsFastMatch,
                    IsShowMetaData = m_yaraRequestArgs.IsShowMetaData,
                    IsShowStrings = m_yaraRequestArgs.IsShowStrings,
                    TimeoutSeconds = m_yaraRequestArgs.TimeoutSeconds
                };
            }

            return matchOptions;
        }

        /// <summary>
        /// Stores the raw DB lines, parses them into AnalysisResults and runs the behaviour scan.
        /// It then replaces null collections with empty ones and removes duplicates. Any failure or
        /// exception clears YaraResult and returns false, which makes GetYaraResultForProcess drop
        /// the process.
        /// </summary>
        public bool TryFillYaraResult(MemoryAnalysisProcessEntity currentProcess, string[] yaraOutputDbRules)
        {
            try
            {
                s_log.Debug("Creating MemoryAnalysisYaraResult");

                currentProcess.YaraResult = new MemoryAnalysisYaraResult();
                currentProcess.YaraResult.Analysis = yaraOutputDbRules;

                if (!TryFillYaraResultWithYaraDbData(currentProcess))
                {
                    currentProcess.YaraResult = null;
                    return false;
                }

                if (!TryFillYaraResultWithYaraBhData(currentProcess))
                {
                    currentProcess.YaraResult = null;
                    return false;
                }

                s_log.Debug("Fill yara data");

                currentProcess.YaraResult.Behaviour = currentProcess.YaraResult.Behaviour ?? new string[0];
                // Duplicates are compared ignoring case under the current culture. Distinct is
                // deferred, so the property holds a lazy sequence over the earlier array.
                currentProcess.YaraResult.Behaviour = currentProcess.YaraResult.Behaviour.Distinct(StringComparer.CurrentCultureIgnoreCase);

                currentProcess.YaraResult.Analysis = currentProcess.YaraResult.Analysis ?? new string[0];
                currentProcess.YaraResult.Analysis = currentProcess.YaraResult.Analysis.Distinct(StringComparer.CurrentCultureIgnoreCase);

                currentProcess.YaraResult.AnalysisResults = currentProcess.YaraResult.AnalysisResults ?? new List<MemoryAnalysisYaraDbResult>();
                // This Distinct uses MemoryAnalysisYaraDbResult's own equality, which is reference
                // equality unless that type overrides it.
                currentProcess.YaraResult.AnalysisResults =
                    currentProcess.YaraResult.AnalysisResults.Distinct();
            }
            catch (Exception exception)
            {
                s_log.Error(string.Format("error in TryFillYaraResult PID:[{0}]", currentProcess.PID), exception);
                currentProcess.YaraResult = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lines that start with 0x, in either case, are skipped. Every other line becomes a result
        /// whose Name and Description are cut out with StringCommonHelper, around a space and
        /// around the description=" attribute, and results with no Name are dropped. The method
        /// always returns true; a null Analysis throws in the foreach instead.
        /// </summary>
        bool TryFillYaraResultWithYaraDbData(MemoryAnalysisProcessEntity currentProcess)
        {
            var currentResults = new List<MemoryAnalysisYaraDbResult>();
            // AnalysisResults
            foreach (var data in currentProcess.YaraResult.Analysis)
            {
                var currData = data;
                if (!currData.ToLower().StartsWith("0x"))
                {
                    var analysis = new MemoryAnalysisYaraDbResult()
                    {
                        Name = StringCommonHelper.Before(currData, " "),
                        Description = StringCommonHelper.Between(currData, "description=\"", "\"")
                    };

                    if (!string.IsNullOrEmpty(analysis.Name))
                    {
                        currentResults.Add(analysis);
                    }
                }
            }

            currentProcess.YaraResult.AnalysisResults = currentResults;

            return true;
        }

        /// <summary>
        /// Fails only when the PID is not numeric. Otherwise it runs the behaviour-rules scan with
        /// fast matching and strings shown, unless the override replaces those settings, and stores
        /// the output lines, or an empty array when the adapter returns null.
        /// </summary>
        bool TryFillYaraResultWithYaraBhData(MemoryAnalysisProcessEntity currentProcess)
        {
            int npID;

            if (!int.TryParse(currentProcess.PID, out npID))
            {
                return false;
            }
            var matchOptions = new YaraMatchRequestOptions(npID) { IsFastMatch = true, IsShowStrings = true };

            matchOptions = SetOverridenYaraConfigOption(matchOptions, npID);
            // Behavior
            var behaviourResults = m_yaraManagerWrapper.GetYaraMatchingStrings
                (MemoryAnalysisYaraEnum.GetBehaviorRulesMatches, matchOptions);

            var behaviourResultsArray = behaviourResults != null ? behaviourResults.ToArray() : new string[0];
            currentProcess.YaraResult.Behaviour = behaviourResultsArray;
            return true;
        }

        /// <summary>
        /// Disposes the command adapter created in the constructor.
        /// </summary>
        public void Dispose()
        {
            m_yaraManagerWrapper?.Dispose();
        }
    }
}
