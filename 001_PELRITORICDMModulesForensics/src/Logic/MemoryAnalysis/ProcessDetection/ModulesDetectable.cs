/*
 * Gives each detector a rule by loaded module file name. Each subclass fixes the name it reports,
 * its rank and its module files. GetRankLevel checks the process's loaded modules against those
 * files and marks the process only on a hit, so running several detectors over one process adds up
 * their names.
 */
using System;
using System.IO;
using System.Linq;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessDetection
{
    /// <summary>
    /// Ranks a process at RankLevel when it has loaded one of the given modules, recording its name
    /// and the module found; any other process gets NoLevel.
    /// </summary>
    public abstract class ModulesDetectable : IDetect
    {
        /// <summary>
        /// Bare file names, compared against the file part of each loaded path.
        /// </summary>
        private readonly string[] m_modules;

        /// <summary>
        /// With no modules given, the detector can never match.
        /// </summary>
        protected ModulesDetectable(AnalysisProcessName analysisProcessName, AnalysisRankLevel rankLevel, params string[] modules)
        {
            AnalysisProcessName = analysisProcessName;
            RankLevel = rankLevel;
            m_modules = modules;
        }

        public AnalysisRankLevel RankLevel { get; private set; }

        public AnalysisProcessName AnalysisProcessName { get; private set; }

        public AnalysisRankLevel GetRankLevel(IAnalysable toAnalyse)
        {
            // Only the file part of each path counts, compared without case, and the first hit in
            // LoadedModules order wins. For example, "C:\Windows\System32\MSHTML.DLL" matches
            // "mshtml.dll". A null LoadedModules gives NoLevel.
            string module = toAnalyse.LoadedModules?.FirstOrDefault(m => m_modules.Contains(Path.GetFileName(m), StringComparer.OrdinalIgnoreCase));
            if (module == null)
            {
                return AnalysisRankLevel.NoLevel;
            }
            // These updates happen only on a hit. A later detector that also matches the same
            // process overwrites AnalysisModule but adds its own name to the list.
            toAnalyse.AnalysisMatchingProcessesNames.Add(AnalysisProcessName);
            toAnalyse.AnalysisModule = module;
            return RankLevel;
        }
    }

    public class PowerShellDetectable : ModulesDetectable
    {
        public PowerShellDetectable() : base(AnalysisProcessName.PowerShell, AnalysisRankLevel.Level1, "System.Management.Automation.dll", "System.Management.Automation.ni.dll") { }
    }

    public class MimikatzDetectable : ModulesDetectable
    {
        public MimikatzDetectable() : base(AnalysisProcessName.Mimikatz, AnalysisRankLevel.Level1, "mimilib.dll") { }
    }

    public class RegSvrDetectable : ModulesDetectable
    {
        public RegSvrDetectable() : base(AnalysisProcessName.RegSvr32, AnalysisRankLevel.Level1, "scrobj.dll") { }
    }

    public class PythonDetectable : ModulesDetectable
    {
        public PythonDetectable() : base(AnalysisProcessName.Python, AnalysisRankLevel.Level1, "python27.dll", "python3.dll") { }
    }

    public class MsHtmlDetectable : ModulesDetectable
    {
        public MsHtmlDetectable() : base(AnalysisProcessName.MsHtml, AnalysisRankLevel.Level2, "mshtml.dll") { }
    }

    public class DotNetReconDetectable : ModulesDetectable
    {
        public DotNetReconDetectable() : base(AnalysisProcessName.DotNetRecon, AnalysisRankLevel.Level2, "System.DirectoryServices.dll", "System.DirectoryServices.AccountManagement.dll") { }
    }
}
