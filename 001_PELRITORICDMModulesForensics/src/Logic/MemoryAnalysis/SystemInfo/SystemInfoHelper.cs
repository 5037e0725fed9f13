/*
 * Reads basic operating-system facts through WMI queries on root\cimv2 and packs them into a
 * WMISysInfoEntity. GetSysInfo queries Win32_OperatingSystem for the architecture, version and
 * system directory and builds the entity. FillPhysicalMemory then runs a second query on
 * Win32_PhysicalMemoryArray and writes the capacity onto an entity it is given, so one must be
 * created first. Both read only the first returned row and turn any exception into a log entry,
 * and GetSysInfo returns null on every failure path.
 */
using CALSAVO.RemoteAgent.Common.Commands;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using System;
using System.Linq;
using System.Reflection;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.SystemInfo
{
    public static class SystemInfoHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null when the command yields no response, no message list or no rows, or when
        /// anything throws, including a missing or null property value.
        /// </summary>
        public static WMISysInfoEntity GetSysInfo()
        {
            try
            {
                var fields = WmiFieldInfo.GetMultiple(new string[] { "SystemDirectory", "OSArchitecture", "Version" });
                var namespaceName = "root\\cimv2";
                var fromName = "win32_OperatingSystem";
                var wmiRequest = new WmiRequest(namespaceName, fields, fromName);
                wmiRequest.SelectAll = false;

                s_log.Debug("Start WMI: Namespace[{0}] Fields[{1}] From[{2}]", namespaceName, fields, fromName);
                var wmiCommand = new WmiCommand();
                // The result of Execute is cast to WmiResponse; a result of another type throws
                // InvalidCastException, which the catch below turns into a null return.
                var wmiResponse = (WmiResponse)wmiCommand.Execute(wmiRequest);

                if (wmiResponse == null)
                {
                    s_log.Error("Failed getting System info - no wmi response from command.");
                    return null;
                }

                s_log.Debug("Finished WMI: MsgCount[{0}]", wmiResponse.messages?.Count());

                var messages = wmiResponse.messages;
                if (messages == null)
                {
                    s_log.Error("Failed getting System info - result.messages is null");
                    return null;
                }

                // Only the first row is read; any further rows are ignored.
                var fist = messages.FirstOrDefault();
#pragma warning disable 252
                if (fist == null)
                {
                    s_log.Error("Failed getting System info - no results from wmi query.");
                    return null;
                }

                string osArch = fist.properties["OSArchitecture"].ToString();
                string version = fist.properties["Version"].ToString();
                // Takes the drive letter from the system directory; for example,
                // "C:\WINDOWS\system32" gives 'C'.
                char? mainDrive = GetMainDrive(fist.properties["SystemDirectory"].ToString());

                return new WMISysInfoEntity(osArch, version, mainDrive);
#pragma warning restore 252

            }
            catch (Exception e)
            {
                s_log.Error($"Query Error: callerName[{nameof(GetSysInfo)}]", e);
                return null;
            }
        }

        /// <summary>
        /// Leaves TotalMemoryKB unchanged on every failure before the parse, but sets it to 0 when
        /// MaxCapacity is empty or not a valid uint. A null sysInfo throws only at the assignment,
        /// after the query has run, and the catch logs it.
        /// </summary>
        public static void FillPhysicalMemory(WMISysInfoEntity sysInfo)
        {
            try
            {
                var fields = WmiFieldInfo.GetMultiple(new string[] { "MaxCapacity" });
                var namespaceName = "root\\cimv2";
                var fromName = "Win32_PhysicalMemoryArray";
                var wmiRequest = new WmiRequest(namespaceName, fields, fromName);
                wmiRequest.SelectAll = false;

                s_log.Debug("Start WMI: Namespace[{0}] Fields[{1}] From[{2}]", namespaceName, fields, fromName);
                var wmiCommand = new WmiCommand();
                var wmiResponse = (WmiResponse)wmiCommand.Execute(wmiRequest);

                if (wmiResponse == null)
                {
                    s_log.Error("Failed getting physical memory - no wmi response from command.");
                    return;
                }

                s_log.Debug("Finished WMI: MsgCount[{0}]", wmiResponse.messages?.Count());

                var messages = wmiResponse.messages;
                if (messages == null)
                {
                    s_log.Error("Failed getting physical memory - result.messages is null");
                    return;
                }

                var fist = messages.FirstOrDefault();
#pragma warning disable 252
                if (fist == null)
                {
                    s_log.Error("Failed getting physical memory - no results from wmi query.");
                    return;
                }

                var maxCapValue = fist.properties["MaxCapacity"].ToString();

                // uint.TryParse rejects negatives and values above 4,294,967,295, and both give 0;
                // "16777216" stores 16,777,216 KB, which is 16 GiB.
                if(string.IsNullOrEmpty(maxCapValue) || !uint.TryParse(maxCapValue, out uint maxCapInKB))
                    sysInfo.TotalMemoryKB = 0;
                else
                    sysInfo.TotalMemoryKB = maxCapInKB;
#pragma warning restore 252
            }
            catch (Exception e)
            {
                s_log.Error($"Query Error: callerName[{nameof(FillPhysicalMemory)}]", e);
            }
        }

        /// <summary>
        /// Returns the first character of the path, or null for null or empty input; no check is
        /// made that it is a letter.
        /// </summary>
        private static char? GetMainDrive(string wmiValue)
        {
            var sysdir = wmiValue;
            return (string.IsNullOrEmpty(sysdir)) ? null : (char?)sysdir[0];
        }
    }    
}
