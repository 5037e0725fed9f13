/*
 * Ranks a process snapshot into scan levels for memory analysis and adds related data to the
 * entities. ProcessRankingAlgorithm first calls UpdateConhostCreator, which tries to pair conhost
 * entities with their creators. It pairs by execution-time adjacency first, then by the parent
 * named in PPID for those still unpaired. A shared PID-keyed map of paired flags carries the first
 * pass's results into the second. Ranking then applies the configured force-scan and do-not-scan
 * name lists before handing the rest to ProcessRankingHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.ProcessExec.Utils;
using CALSAVO.RemoteAgent.Common.ProcessExecution.Args;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Utils.Parallel;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis
{
    public static class MemoryAnalysisHelper
    {
        #region Fields

        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Fields

        #region Constants

        public const string NORMALIZED_CONHOST = "conhost";
        public const string NORMALIZED_CSRSS = "csrss";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Returns null for null or empty input, for a string that is not a valid SID, and for a
        /// SID with no mapped account. Failures are logged at Debug level and never rethrown.
        /// </summary>
        public static string TranslateSIDToCN(string sID)
        {
            try
            {
                if (string.IsNullOrEmpty(sID))
                {
                    return null;
                }

                // The constructor throws on text not in SID form, and Translate throws when no
                // account maps to the SID; both cases end in the catch below.
                SecurityIdentifier secIdentifier = new SecurityIdentifier(sID);
                string cN = secIdentifier.Translate(typeof(NTAccount)).ToString();
                if (string.IsNullOrEmpty(cN))
                {
                    return null;
                }

                return cN;
            }
            catch (Exception exc)
            {
                s_log.Debug(string.Format("TranslateSIDToCN::SID[{0}]", sID), exc);
                return null;
            }
        }

        /// <summary>
        /// Updates entities in place, then replaces the caller's sequence with the values of a
        /// PID-keyed map, so entities sharing a PID collapse to the last one seen. If a failure
        /// escapes the per-item handler, the caller's sequence is left unchanged.
        /// </summary>
        public static void UpdateConhostCreator(ref IEnumerable<MemoryAnalysisProcessEntity> processes)
        {
            try
            {
                // A value of false means the PID is not yet paired. Both passes set it to true for
                // the conhost and its creator, so the parent-name pass does not pair them again.
                var fallBackRemainigItemsByProcessID = new Dictionary<string, bool>();
                var mapProcessesByPID = new Dictionary<string, MemoryAnalysisProcessEntity>();

                foreach (var proc in processes)
                {
                    try
                    {
                        // fill collections to find conhost asociations
                        fallBackRemainigItemsByProcessID[proc.PID] = false;
                        mapProcessesByPID[proc.PID] = proc;
                    }
                    catch (Exception exc)
                    {
                        s_log.Error(exc, "UpdateConhostCreator");
                    }
                }

                // first algorithm: find cback time
                UpdateCreatorByExecutionTime(ref fallBackRemainigItemsByProcessID, ref mapProcessesByPID);

                // second algorithm: find if there is any process candidate
                UpdateCreatorByParentName(ref fallBackRemainigItemsByProcessID, ref mapProcessesByPID);

                processes = mapProcessesByPID.Values;
            }
            catch (Exception exc)
            {
                s_log.Error("UpdateConhostCreator", exc);
            }
        }

        /// <summary>
        /// Fallback for conhosts the time pass left unpaired: the process named by PPID becomes the
        /// creator, unless it is csrss, is already paired, or is absent from the map. Example:
        /// conhost 812 with PPID 640, where 640 is an unpaired cmd.exe, gets CreatorOrChildPID
        /// "640". Process 640 gets IsCreator true and CreatorOrChildPID "812".
        /// </summary>
        private static void UpdateCreatorByParentName(
            ref Dictionary<string, bool> fallBackRemainigItemsByProcessID,
            ref Dictionary<string, MemoryAnalysisProcessEntity> processesToUpdate)
        {
            try
            {
                // iterate over a copy so the fallback list can be updated inside the loop
                foreach (var fallBackPID in new Dictionary<string, bool>(fallBackRemainigItemsByProcessID))
                {
                    try
                    {
                        // Reads the live dictionary, not the copy, so an entry marked true earlier
                        // in this same loop is skipped.
                        if (fallBackRemainigItemsByProcessID[fallBackPID.Key])
                        {
                            continue;
                        }

                        //get current process to update(conhost)                        
                        var conhostCurrentProcess = processesToUpdate[fallBackPID.Key];
                        if (conhostCurrentProcess == null)
                        {
                            continue;
                        }

                        if (!ProcessListHelper.NormalizeProcessName(conhostCurrentProcess.ProcessName)
                                .Equals(NORMALIZED_CONHOST, StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }

                        if (processesToUpdate.ContainsKey(conhostCurrentProcess.PPID))
                        {
                            //get candidate creator  process(conhost creator, ejecutable main owner)
                            var parentProcess = processesToUpdate[conhostCurrentProcess.PPID];

                            // only update when parent is NOT csrss and has not been updated
                            if (!ProcessListHelper.NormalizeProcessName(parentProcess.ProcessName)
                                .Equals(NORMALIZED_CSRSS, StringComparison.CurrentCultureIgnoreCase)
                                && !fallBackRemainigItemsByProcessID[parentProcess.PID])
                            {
                                //update parent, current state
                                processesToUpdate[parentProcess.PID].IsCreator = true;
                                processesToUpdate[parentProcess.PID].CreatorOrChildPID = conhostCurrentProcess.PID;

                                //update current
                                processesToUpdate[conhostCurrentProcess.PID].CreatorOrChildPID = parentProcess.PID;

                                //update fallback list
                                fallBackRemainigItemsByProcessID[parentProcess.PID] = true;
                                fallBackRemainigItemsByProcessID[conhostCurrentProcess.PID] = true;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        s_log.Error(exc, "UpdateCreatorByParentName");
                    }
                }
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "UpdateCreatorByParentName");
            }
        }

        /// <summary>
        /// Sorts entities with an ExecutionTime in ascending order and compares each conhost only
        /// with its immediate neighbours in that order. If exactly one neighbour started within the
        /// window, that neighbour becomes the creator. If both or neither did, the conhost is left
        /// for the parent-name pass. This pass only sets the fallback flags and never reads them.
        /// </summary>
        public static void UpdateCreatorByExecutionTime(
            ref Dictionary<string, bool> fallBackRemainigItemsByProcessID,
            ref Dictionary<string, MemoryAnalysisProcessEntity> processesToUpdate)
        {
            try
            {
                // The window is 500 ms: 500 times 10,000 ticks per millisecond gives 5,000,000
                // ticks of 100 ns, the unit compared below.
                const int TOLERANCE_SECOND = 500;

                // milliseconds >> cback delay in ticks
                var cbackDelayInMillisec = TOLERANCE_SECOND * 10000;

                //Create List ordered by ExecutionTime
                var processList = processesToUpdate.Values.Where(t => t.ExecutionTime != null).OrderBy(t => t.ExecutionTime.Value).ToList();

                for (int idx = 0; idx < processList.Count; idx++)
                {
                    MemoryAnalysisProcessEntity proc = processList[idx];

                    //only conhost processes
                    if (ProcessListHelper.NormalizeProcessName(proc.ProcessName).Equals(NORMALIZED_CONHOST
                        , StringComparison.CurrentCultureIgnoreCase))
                    {
                        MemoryAnalysisProcessEntity creatorProcess = null;
                        //get current process
                        MemoryAnalysisProcessEntity conhostCurrentProcess = proc;
                        MemoryAnalysisProcessEntity beforeProcess = null;
                        MemoryAnalysisProcessEntity afterProcess = null;

                        //get before and after process
                        var isBeforeBCack = false;
                        if (idx > 0)
                        {
                            beforeProcess = processList[idx - 1];
                            // The list is sorted ascending, so both differences are never negative
                            // and only the upper bound is checked. Example: a conhost at 10.00 s
                            // and a neighbour at 9.80 s differ by 2,000,000 ticks, which is inside
                            // the window.
                            isBeforeBCack = (conhostCurrentProcess.ExecutionTime.Value.Ticks
                                - beforeProcess.ExecutionTime.Value.Ticks) <= cbackDelayInMillisec;
                        }

                        var isAfterBCack = false;
                        if (idx < processList.Count - 1)
                        {
                            afterProcess = processList[idx + 1];
                            isAfterBCack = (afterProcess.ExecutionTime.Value.Ticks
                                - conhostCurrentProcess.ExecutionTime.Value.Ticks)
                                <= cbackDelayInMillisec;
                        }

                        // Example: with neighbours at 9.80 s and 11.00 s around a conhost at 10.00
                        // s, only the earlier one is within the window, so it becomes the creator.
                        // With neighbours at 9.80 s and 10.30 s, both qualify and nothing is
                        // paired.
                        if (!(isBeforeBCack && isAfterBCack))
                        {
                            if (isBeforeBCack || isAfterBCack)
                            {
                                creatorProcess = isBeforeBCack ? beforeProcess : afterProcess;
                                // use before, after odd

                                //update back conhost --> creator
                                processesToUpdate[creatorProcess.PID].CreatorOrChildPID = conhostCurrentProcess.PID;
                                processesToUpdate[creatorProcess.PID].IsCreator = true;

                                //update ahead conhost --> child
                                processesToUpdate[conhostCurrentProcess.PID].CreatorOrChildPID = creatorProcess.PID;
                                processesToUpdate[conhostCurrentProcess.PID].IsCreator = false;

                                //update fallback list
                                fallBackRemainigItemsByProcessID[creatorProcess.PID] = true;
                                // Marking both sides stops the parent-name pass from pairing this
                                // conhost or this creator again.
                                fallBackRemainigItemsByProcessID[conhostCurrentProcess.PID] = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "UpdateCreatorByExecutionTime");
            }
        }

        /// <summary>
        /// A name in ProcessNamesToForceScan puts the process in Level1, even if it is also in
        /// ProcessNamesToNotScan. A name only in ProcessNamesToNotScan gets NoLevel, and the
        /// continue keeps its PID out of every list. All other processes are ranked from the entity
        /// and its parent, which is null when PPID is not a key of processDict. If an exception
        /// stops the loop, the lists filled so far are still returned.
        /// </summary>
        public static Dictionary<AnalysisRankLevel, List<string>> ProcessRankingAlgorithm(IDictionary<string, MemoryAnalysisProcessEntity> processDict,
             MemoryAnalysisYaraConfig yaraRequestArgs)
        {
            // A null or bad YARA configuration ranks with empty lists.
            var processNamesToForceScan = new HashSet<string>(yaraRequestArgs?.ProcessNamesToForceScan ?? new string[0]);
            // The default string comparer is used, so configured names must match ProcessName
            // exactly, including case and any ".exe" suffix.
            var processNamesToNotScan = new HashSet<string>(yaraRequestArgs?.ProcessNamesToNotScan ?? new string[0]);

            var result = new Dictionary<AnalysisRankLevel, List<string>>();
            // Creating all seven lists up front lets callers index any of these levels without
            // checking for a missing key.
            result[AnalysisRankLevel.NoLevel] = new List<string>();
            result[AnalysisRankLevel.Level1] = new List<string>();
            result[AnalysisRankLevel.Level2] = new List<string>();
            result[AnalysisRankLevel.Level3] = new List<string>();
            result[AnalysisRankLevel.Level4] = new List<string>();
            result[AnalysisRankLevel.Conhost] = new List<string>();
            result[AnalysisRankLevel.WScript] = new List<string>();

            try
            {
                IEnumerable<MemoryAnalysisProcessEntity> processes = processDict.Values;

                // Asociates conhst with his parent create, but before change logic parent process execution time and name rule
                UpdateConhostCreator(ref processes);

                foreach (var process in processes)
                {
                    // if process name exists in the force scan list, add to level 1
                    if (processNamesToForceScan.Contains(process.ProcessName))
                    {
                        process.RankLevel = AnalysisRankLevel.Level1; // forces scanning of process
                    }
                    else
                    {
                        // if process name exists in the not scan list, discard it. Defaults to 'no level'
                        if (processNamesToNotScan.Contains(process.ProcessName))
                        {
                            process.RankLevel = AnalysisRankLevel.NoLevel; // ignores scanning of process
                            continue;
                        }

                        MemoryAnalysisProcessEntity parentProcess;
                        processDict.TryGetValue(process.PPID, out parentProcess);

                        // populate the process' rule level according to it's name
                        process.RankLevel = ProcessRankingHelper.GetProcessRankLevel(process, parentProcess);
                    }

                    // add the PID to the intented scan level in the collection
                    if (result.ContainsKey(process.RankLevel))
                    {
                        // A level outside the seven prefilled keys is set on the entity but not
                        // listed in the result.
                        result[process.RankLevel].Add(process.PID);
                    }
                }
            }
            catch (Exception exc)
            {
                s_log.Error("ProcessRankingAlgorithm", exc);
            }

            return result;
        }

        /// <summary>
        /// Hands each entity to FillYaraResultWithShellContent through the project's
        /// Parallel.ForEach helper. Each call writes only to its own entity's YaraResult.
        /// </summary>
        public static void FillYaraResultsWithShellContent(IEnumerable<MemoryAnalysisProcessEntity> yaraObjsCON,
            EnvironmentManager env, IFilterShellContent filter)
        {
            Parallel.ForEach(yaraObjsCON, t =>
            {
                FillYaraResultWithShellContent(t, env, filter);
            }, 20);
        }

        #endregion Public Methods
        /// <summary>
        /// YaraResult must already be set, because it is dereferenced without a check. A PID that
        /// uint.Parse cannot read throws out of this method, since nothing here catches it. The
        /// filter is applied only when StartShellProcessAsUser returns at least one string.
        /// </summary>
        public static void FillYaraResultWithShellContent(MemoryAnalysisProcessEntity tempShell, EnvironmentManager env, IFilterShellContent filter)
        {
            s_log.DebugFormat("Start::FillYaraResultWithShellContent pid[{0}]", tempShell.PID);

            // Always initialize, even if no shell content is found.
            tempShell.YaraResult.ShellContent = new string[] { };

            var execArgs = new ShellProcessCommandArg();
            execArgs.PID = uint.Parse(tempShell.PID);

            var shells = StartShellProcessAsUser.Instance.Execute<string[]>(execArgs, execArgs.PID, env.LibPath);
            if (shells != null && shells.Length != 0)
            {
                s_log.DebugFormat("InProgress::FillYaraResultWithShellContent::pid[{0}]::shells[{1}]", tempShell.PID, shells.Length);

                var contentFiltered = filter.GetContentFiltered(shells);

                tempShell.YaraResult.ShellContent = contentFiltered;

                s_log.DebugFormat("InProgress::FillYaraResultWithShellContent::pid[{0}]::shellsFiltered[{1}]", tempShell.PID, contentFiltered.Count);
            }
        }
    }
}
