/*
 * Reads running processes from WMI's Win32_Process class and reshapes their parent links into a
 * tree. GetProcessList turns each WMI message into a MemoryAnalysisProcessEntity. FilterProcesses
 * then reparents csrss, winlogon and the first wininit to PID "4". It picks an unused sentinel PID
 * and has CollectionHelper break parent cycles by pointing one member of each detected cycle at
 * that sentinel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis
{
    public static class ProcessListHelper
    {
        #region Fields

        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Example: "ConHost.EXE" becomes "conhost", while a name without the suffix is only
        /// lowercased. A null name throws.
        /// </summary>
        public static string NormalizeProcessName(string pName)
        {
            pName = pName.ToLower();
            if (pName.EndsWith(".exe"))
            {
                pName = pName.Substring(0, pName.Length - 4);
            }

            return pName;
        }

        public static string ToCleanPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            return path.Trim('"');
        }

        /// <summary>
        /// Every word character followed by a colon is replaced, not only a leading drive. For
        /// example, "C:\Windows\a.exe" becomes ":\Windows\a.exe".
        /// </summary>
        public static string RemoveDriveFromPath(this string path)
        {
            Regex pathRegex = new Regex(@"[\w][:]");

            return pathRegex.Replace(path, ":");
        }

        /// <summary>
        /// Returns null rather than an empty list when the response or its messages are null, or
        /// when any step throws, such as a message lacking a requested property.
        /// </summary>
        public static List<MemoryAnalysisProcessEntity> GetProcessList()
        {
            var processes = new List<MemoryAnalysisProcessEntity>();

            try
            {
                IEnumerable<WmiFieldInfo> fields = WmiFieldInfo.GetMultiple(new string[] { "Name", "ProcessID", "ParentProcessId",
                    "CommandLine", "ExecutablePath", "WorkingSetSize" });

                var wmiCmd = new WmiCommand();
                string namespaceName = @"root\cimv2";
                string from = "Win32_Process";
                var wmiReq = new WmiRequest(namespaceName, fields, from);
                wmiReq.SelectAll = false;

                s_log.Debug("Start WMI: Namespace[{0}] Fields[{1}] From[{2}]", namespaceName, fields, from);

                var wmiResp = (WmiResponse)wmiCmd.Execute(wmiReq);

                if (wmiResp == null)
                {
                    return null;
                }

                s_log.Debug("Finished WMI: MsgCount[{0}]", wmiResp.messages?.Count());

                if (wmiResp.messages == null)
                {
                    return null;
                }

                foreach (var message in wmiResp.messages)
                {
                    string processName = message.properties["Name"].ToString();
                    string pid = message.properties["ProcessID"].ToString();
                    string ppid = message.properties["ParentProcessId"].ToString();
                    // CommandLine and ExecutablePath can be null for protected processes; the WMI
                    // query already gives an empty string for a null value.
                    string commandline = message.properties["CommandLine"].ToString();
                    string executablePath = message.properties["ExecutablePath"].ToString();
                    string workingSetSize = message.properties["WorkingSetSize"].ToString();
                    var process = new MemoryAnalysisProcessEntity(processName, pid, ppid,
                        commandline, executablePath, workingSetSize);
                    processes.Add(process);
                }

                return processes;
            }
            catch (Exception exc)
            {
                s_log.Error("Query Error: callerName[GetProcessList]", exc);
                return null;
            }
        }

        /// <summary>
        /// Changes the given entities' PPIDs and returns a list built from an int-keyed map, so
        /// only the first entity for a repeated PID is kept. If a PID or PPID is not an integer,
        /// the error is logged and the input list is returned with the reparenting already applied.
        /// </summary>
        public static List<MemoryAnalysisProcessEntity> FilterProcesses(List<MemoryAnalysisProcessEntity> processes)
        {
            bool wininitFound = false;
            if (processes == null)
            {
                return null;
            }
            foreach (var proc in processes)
            {
                string lowProcessName = proc.ProcessName.ToLower();
                // Matches the full lowercase file name including ".exe". Every csrss and winlogon
                // is reparented, but only the first wininit.
                if (lowProcessName == "csrss.exe" || lowProcessName == "winlogon.exe")
                {
                    // make the parent the system
                    proc.PPID = "4";
                }
                else if (lowProcessName == "wininit.exe" && !wininitFound)
                {
                    // make the parent the system
                    proc.PPID = "4";
                    wininitFound = true;
                }
            }
            try
            {
                var processDict = CollectionHelper.ToDictionarySafe(processes, entity => Int32.Parse(entity.PID));
                // Starts at 9999 and counts down until it reaches a value that no entity uses as a
                // PID or PPID.
                var fakeProcessFlag = CollectionHelper.GetFakeProcessFlag(processDict);
                CollectionHelper.RemoveCircularLinks(processDict
                    , (pID) => GetPPIDByPID(pID, processDict, fakeProcessFlag), fakeProcessFlag);
                processes = processDict.Values.ToList();

                return processes;
            }
            catch (Exception exc)
            {
                s_log.Error("Error in RemoveCircularLinks no change will be made to process collection", exc);
                return processes;
            }
        }

        /// <summary>
        /// Unknown PIDs and the sentinel itself map to the sentinel. Every chain therefore ends in
        /// a one-element loop, which the cycle check treats as a root, not a cycle.
        /// </summary>
        private static int GetPPIDByPID(int child, IDictionary<int, MemoryAnalysisProcessEntity> processDict, int fakeProcessFlag)
        {
            // only exists PPID if processId is in Dictionary
            if (child != fakeProcessFlag && processDict.ContainsKey(child))
            {
                return Int32.Parse(processDict[child].PPID);
            }

            return fakeProcessFlag;
        }

        #endregion Public Methods
    }
}
