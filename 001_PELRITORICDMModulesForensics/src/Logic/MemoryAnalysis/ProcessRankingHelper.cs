/*
 * Assigns each memory-analysis process a rank level that sets how much attention it gets.
 * GetProcessRankLevel walks an ordered chain of checks and returns at the first one that fires.
 * The chain runs through exclusion lists and special names, then the module detectors in
 * s_rankLevelRulesCalculators, then the static name sets, working-set size, signer company and
 * parent-process rules. The name sets, constants and detector table are static and shared by every
 * call. GetRankFromProcessModules also writes a fresh AnalysisMatchingProcessesNames set onto the
 * entity it ranks. Because each check returns early, moving one changes which level a process
 * gets.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessDetection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis
{
    public static class ProcessRankingHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared comparer for the four risk sets below; s_falsePositiveName,
        /// s_falsePositiveCreatorName and s_highRiskParents use current-culture case-insensitive
        /// comparison instead.
        /// </summary>
        public static readonly RankProcessComparer s_rankComparer = new RankProcessComparer();

        #region HighRisk
        /// <summary>
        /// Names that go straight to Level1, checked after the module detectors but before the
        /// creator, medium and low rules.
        /// </summary>
        public static readonly HashSet<string> HighRisk = new HashSet<string>(s_rankComparer){
            //scripting
            "powershell.exe", //powershell
            "cmd.exe", "xcmd.exe",
            "wce.exe",
            "net.exe", "net1.exe",
            "python27.exe", "python34.exe", "pywin.exe", "python.exe", //python
            "mimikatz.exe",
            "psexesvc.exe",
            "cdb.exe", //CDB.EXE sometimes signed by Microsoft
            "regsvcs.exe", "regasm.exe"
        };
        #endregion

        #region MedRisk
        /// <summary>
        /// Names ranked Level2, looked up with the lower-cased process name.
        /// </summary>
        public static readonly HashSet<string> MedRisk = new HashSet<string>(s_rankComparer){
            "explorer.exe", "iexplore.exe", "calc.exe",
            "spoolsv.exe",
            "acrord32.exe",
            "java.exe",
            "mmc.exe"
        };
        #endregion

        #region Low
        /// <summary>
        /// Names ranked Level3, looked up with the lower-cased process name.
        /// </summary>
        public static readonly HashSet<string> LowRisk = new HashSet<string>(s_rankComparer) {
            "svchost.exe",
            "winlogon.exe",
            "skypehost.exe"
        };
        #endregion

        #region NoRisk
        /// <summary>
        /// Names exempt from the Level4 small-working-set rule; a name here that matches no earlier
        /// set still goes on to the company, dotted-name and parent checks.
        /// </summary>
        public static readonly HashSet<string> NoRisk = new HashSet<string>(s_rankComparer){
            "csrss.exe", "system", "systemidleprocess", "wininit.exe", "sfc.exe",
            "ModuleCoreService.exe", "inSync.exe", "inSyncUSyncer.exe",
            "iptray.exe", "ccsvchst.exe", "CcmExec.exe", "mfecanary.exe", "fcag.exe", "wlanext.exe", "DefendpointService.exe", "OfficeHubTaskHost.exe", "SensorDBSynch.exe", "fcags.exe", "McScript_InUse.exe", "wsnm.exe",
            "wssm.exe", "CylanceSvc.exe", "ccSvcHst.exe", "CiscoJabber.exe", "iptray.exe", "SmcGui.exe", "AeXNSAgent.exe", "AeXAgentUIHost.exe", "snowagent.exe", "CrashPlanDesktop.exe", "Pulse.exe",
            "wdp.exe", "OneDrive.exe", "Symcorpui.exe", "sqlwriter.exe", "fdhost.exe.exe", "rotatelogs.exe", "ReportingServicesService.exe",
            "rotatelogs.exe", "postgres.exe", "PELRITORCollector.exe", "sepWscSvc64.exe", "SISIPSService.exe", "SISIPSUtil.exe", "SISIDSService.exe",
            "CAFServiceMain.exe", "SecurityHealthSystray.exe", "SmcGui.exe", "sepWscSvc.exe", "webextbridge.exe", "services.exe",
            "System", "SystemIdleProcess", "Registry", "smss.exe", "SecurityHealthService.exe", "SgrmBroker.exe", "SearchApp.exe",
        };

        /// <summary>
        /// Names that GetProcessRankLevel ranks NoLevel before any other rule runs, compared
        /// ignoring case; IsFalsePositive looks them up with the unchanged process name.
        /// </summary>
        public static readonly HashSet<string> s_falsePositiveName = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase)
        {
            "OneDrive.exe",
            "explorer.exe",
            "SISIDSService.exe",
            "OfficeHubTaskHost.exe",
            "NativeApiClientx64.exe",
            "NativeApiClientx86.exe",
            "NativeApiClientWin32.exe",
            "NativeApiClient.exe",
            "Symcorpui.exe",
            "sqlwriter.exe",
            "fdhost.exe.exe",
            "rotatelogs.exe",
            "SymDiagUi4.exe",
            "ReportingServicesService.exe",
            "postgres.exe",
            "svchost.exe",
            "msdtc.exe",
            "SemSvc.exe",
            "mysqld.exe",
            "mongod.exe",
            "httpd.exe",
            "spoolsv.exe",
            "WUDFHost.exe",
            "ibmpmsvc.exe",
            "igfxCUIService.exe",
            "nxtcoordinator.exe",
            "nxtsvc.exe",
            "ArelliaACSvc.exe",
            "ETDService.exe",
            "RtkAudioService64.exe",
            "PulseSecureService.exe",
            "armsvc.exe",
            "AdobeUpdateService.exe",
            "Arellia.Agent.Service.exe",
            "Box.Desktop.UpdateService.exe",
            "AGSService.exe",
            "AGMService.exe",
            "arubanetsvc.exe",
            "ClearPassOnGuardAgentService.exe",
            "OfficeClickToRun.exe",
            "horizon_client_service.exe",
            "ClearPassAgentController.exe",
            "IntelCpHDCPSvc.exe",
            "DSAService.exe",
            "EvtEng.exe",
            "esif_uf.exe",
            "ibtsiva.exe",
            "PanGPS.exe",
            "RegSrvc.exe",
            "SecureConnector.exe",
            "ccSvcHst.exe",
            "SyUIUExtSvc.exe",
            "tphkload.exe",
            "SurSvc.exe",
            "snowagent.exe",
            "sepWscSvc64.exe",
            "ZeroConfigService.exe",
            "IntelCpHeciSvc.exe",
            "tbtsvc.exe",
            "PresentationFontCache.exe",
            "SearchIndexer.exe",
            "SecurityHealthService.exe",
            "aesm_service.exe",
            "jhi_service.exe",
            "AeXNSAgent.exe",
            "DolbyDAX2API.exe",
            "grmBroker.exe",
            "VSSVC.exe",
            "sppsvc.exe",

            "chrome.exe",
            "iexplore.exe",
            "firefox.exe",

            "runtimebroker.exe",
            "System",
            "Secure System",
            "Registry",

            "csrss.exe",
            "wininit.exe",
            "lsass.exe",
            "dwm.exe",
            "Memory Compression",

            "CrashPlanDesktop.exe",
            "CrashPlanService.exe",
            "AeXAgentUIHost.exe",

        };

        /// <summary>
        /// Processes whose creator flag IsLevel1Creator ignores, so they can't reach Level1 through
        /// that rule.
        /// </summary>
        public static readonly HashSet<string> s_falsePositiveCreatorName = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase)
        {
            "mfecanary.exe",
            "ccSvcHst.exe"
        };

        /// <summary>
        /// Parent names that make IsChildOfSuspicious true when they match PPID_Name, ignoring
        /// case.
        /// </summary>
        public static readonly HashSet<string> s_highRiskParents = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase)
        {
            "services.exe",
            "Runtimebroker.exe",
            "WmiPrvSE.exe",
            "explorer.exe",
        };

        #endregion

        /// <summary>
        /// One detector per AnalysisProcessName; GetRankFromProcessModules runs every entry and
        /// keeps the lowest rank returned, so the result does not depend on the dictionary's
        /// enumeration order.
        /// </summary>
        private static readonly Dictionary<AnalysisProcessName, IDetect> s_rankLevelRulesCalculators = new Dictionary<AnalysisProcessName, IDetect> {
            {AnalysisProcessName.PowerShell, new PowerShellDetectable() },
            {AnalysisProcessName.Mimikatz, new MimikatzDetectable() },
            {AnalysisProcessName.RegSvr32, new RegSvrDetectable() },
            {AnalysisProcessName.Python, new PythonDetectable() },
            {AnalysisProcessName.MsHtml, new MsHtmlDetectable() },
            {AnalysisProcessName.DotNetRecon, new DotNetReconDetectable() }
        };

        /// <summary>
        /// Returns the first rank whose rule matches, in this order: no name, false positive,
        /// conhost, wscript, module detectors, HighRisk, creator, MedRisk, LowRisk, small working
        /// set, Microsoft company, dotted name, suspicious parent, unknown parent. parent may be
        /// null; it is only read for the command-line check in IsChildOfSuspicious.
        /// </summary>
        public static AnalysisRankLevel GetProcessRankLevel(MemoryAnalysisProcessEntity toAnalyse, MemoryAnalysisProcessEntity parent)
        {
            if (string.IsNullOrEmpty(toAnalyse.ProcessName))
            {
                s_log.WarnFormat("Process with no name pID[{0}]", toAnalyse.PID);
                return AnalysisRankLevel.NoLevel;
            }

            // Lower-cased copy used for the constant comparisons and the medium, low and no-risk
            // lookups.
            string lower = toAnalyse.ProcessName.ToLower();

            if (IsFalsePositive(toAnalyse))
            {
                return AnalysisRankLevel.NoLevel;
            }

            if (lower.Equals(CONHOST_PROCESS_NAME))
            {
                return AnalysisRankLevel.Conhost;
            }


            if (lower.Equals(WSCRIPT_PROCESS_NAME))
            {
                return AnalysisRankLevel.WScript;
            }

            AnalysisRankLevel modulesRankLevel;
            // A detector verdict wins over every name-based list below, so a process ranked from
            // its modules keeps that level even if its name is also in HighRisk.
            if ((modulesRankLevel = GetRankFromProcessModules(toAnalyse)) != AnalysisRankLevel.NoLevel)
            {
                return modulesRankLevel;
            }

            if (HighRisk.Contains(toAnalyse.ProcessName))
                return AnalysisRankLevel.Level1;

            if (IsLevel1Creator(toAnalyse))
            {
                return AnalysisRankLevel.Level1;
            }

            if (MedRisk.Contains(lower))
                return AnalysisRankLevel.Level2;

            if (LowRisk.Contains(lower))
                return AnalysisRankLevel.Level3;

            // Thanks to the short-circuit, WorkingSetSize is parsed only for names outside NoRisk;
            // long.Parse throws on null or non-numeric text and nothing here catches it. Example:
            // an unlisted foo.exe with WorkingSetSize "12000000" gives 12,000,000 < 40,000,000 and
            // ranks Level4, while "50000000" falls through to the checks below.
            if (!NoRisk.Contains(lower) &&
                 long.Parse(toAnalyse.WorkingSetSize) < LEVEL_4_MAXIMUM_WORKING_SET)
            {
                return AnalysisRankLevel.Level4;
            }

            // Only names in NoRisk or with a working set of at least LEVEL_4_MAXIMUM_WORKING_SET
            // get here. A main module whose company equals the Microsoft name, ignoring case, ends
            // the chain with NoLevel before the name and parent rules run.
            if (!string.IsNullOrEmpty(toAnalyse.MainModuleCompany) &&
                 string.Equals(FALSE_POSITIVE_MICROSOFT_COMPANY_NAME, toAnalyse.MainModuleCompany, StringComparison.CurrentCultureIgnoreCase))
            {
                return AnalysisRankLevel.NoLevel;
            }

            if (IsProcessNameWithTwoDots(toAnalyse))
            {
                return AnalysisRankLevel.Level2;
            }

            if (IsChildOfSuspicious(toAnalyse, parent))
            {
                return AnalysisRankLevel.Level2;
            }

            // Reached only when PPID_Name is empty or names no suspicious parent.
            // IsChildOfSuspicious returns false for an empty name, so this check is what ranks
            // processes with no parent name Level2.
            if (IsChildOfUnknown(toAnalyse))
            {
                return AnalysisRankLevel.Level2;
            }

            return AnalysisRankLevel.NoLevel;
        }

        /// <summary>
        /// Working-set bound in the same units as WorkingSetSize; only a value strictly below it
        /// qualifies for Level4.
        /// </summary>
        public const long LEVEL_4_MAXIMUM_WORKING_SET = 40000000;
        public const string CONHOST_PROCESS_NAME = "conhost.exe";
        public const string WSCRIPT_PROCESS_NAME = "wscript.exe";
        public const string FALSE_POSITIVE_MICROSOFT_COMPANY_NAME = "Microsoft Corporation";
        /// <summary>
        /// Compared with the parent's whole command line, ignoring case, so any extra or missing
        /// argument makes the match fail.
        /// </summary>
        public const string HIGH_RISK_PARENT_CMD_LINE = @"C:\WINDOWS\system32\svchost.exe -k DcomLaunch -p";

        #region GetProcessRankLevel Partial (2-3)

        /// <summary>
        /// Splits on '.' and counts the parts: "report.pdf.exe" gives 3 parts and returns true,
        /// "notepad.exe" gives 2 and returns false. A name ending in a dot, such as "a.exe.", also
        /// gives 3.
        /// </summary>
        private static bool IsProcessNameWithTwoDots(MemoryAnalysisProcessEntity toAnalyse)
        {
            return (toAnalyse.ProcessName.ToLower().Split(new char[] { '.' }).Length > 2);
        }

        /// <summary>
        /// Checks PPID_Name against s_highRiskParents first; the parent entity is consulted only
        /// when that name misses and parent is not null.
        /// </summary>
        private static bool IsChildOfSuspicious(MemoryAnalysisProcessEntity toAnalyse, MemoryAnalysisProcessEntity parent)
        {
            if (string.IsNullOrEmpty(toAnalyse.PPID_Name))
            {
                return false;
            }

            if (s_highRiskParents.Contains(toAnalyse.PPID_Name))
            {
                return true;
            }

            if (parent == null)
            {
                return false;
            }

            return string.Equals(parent.CMDLine, HIGH_RISK_PARENT_CMD_LINE, StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool IsChildOfUnknown(MemoryAnalysisProcessEntity toAnalyse)
        {
            if (string.IsNullOrEmpty(toAnalyse.PPID_Name))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Name-only check, case-insensitive through the set's comparer; logs each hit at info
        /// level.
        /// </summary>
        public static bool IsFalsePositive(MemoryAnalysisProcessEntity toAnalyse)
        {
            var isFalsePositive = s_falsePositiveName.Contains(toAnalyse.ProcessName);
            
            if (isFalsePositive)
            {
                s_log.InfoFormat("GetProcessRankLevel::IsFalsePositive::processName[{0}]", toAnalyse.ProcessName);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Level1 rule for creator processes: the IsCreator flag counts unless the name is in
        /// s_falsePositiveCreatorName.
        /// </summary>
        private static bool IsLevel1Creator(MemoryAnalysisProcessEntity toAnalyse)
        {
            if (IsFalsePositiveCreator(toAnalyse))
            {
                return false;
            }

            if (toAnalyse.IsCreator)
            {
                s_log.InfoFormat("GetProcessRankLevel::IsLevel1Creator::processName[{0}]", toAnalyse.ProcessName);
            }

            return toAnalyse.IsCreator;
        }

        private static bool IsFalsePositiveCreator(MemoryAnalysisProcessEntity toAnalyse)
        {
            var isFalsePositiveCreator = s_falsePositiveCreatorName.Contains(toAnalyse.ProcessName);

            if(isFalsePositiveCreator)
            {
                s_log.InfoFormat("GetProcessRankLevel::IsFalsePositiveCreator::processName[{0}]", toAnalyse.ProcessName);
            }

            return isFalsePositiveCreator;
        }

        #region GetRankFromProcessModules
        /// <summary>
        /// Starts at NoLevel and lowers rank to each detector result that is smaller. It returns
        /// the smallest enum value any detector gives, or NoLevel if none gives less. A null entity
        /// or an empty module list returns NoLevel without running any detector.
        /// </summary>
        private static AnalysisRankLevel GetRankFromProcessModules(MemoryAnalysisProcessEntity toAnalyse)
        {
            AnalysisRankLevel rank = AnalysisRankLevel.NoLevel;

            try
            {
                if (toAnalyse == null
                    || toAnalyse.LoadedModules == null ||
                    !toAnalyse.LoadedModules.Any())
                {
                    return AnalysisRankLevel.NoLevel;
                }

                // Replaces any earlier set on the entity with an empty one before the detectors
                // run; this happens only when modules are present.
                toAnalyse.AnalysisMatchingProcessesNames = new HashSet<AnalysisProcessName>();

                foreach (var pName in s_rankLevelRulesCalculators)
                {
                    var generatedRank = pName.Value.GetRankLevel(toAnalyse);
                    if (generatedRank < rank) rank = generatedRank;
                }

                if(rank != AnalysisRankLevel.NoLevel)
                {
                    s_log.InfoFormat("GetProcessRankLevel::GetRankFromProcessModules::processName[{0}]", toAnalyse.ProcessName);
                }
            }
            catch (Exception e)
            {
                // A throwing detector is logged, the detectors after it are skipped, and the rank
                // reached by the earlier detectors is still returned.
                s_log.Error(e, "GetRankFromProcessModules");
            }

            return rank;
        }
        #endregion


    }
}
