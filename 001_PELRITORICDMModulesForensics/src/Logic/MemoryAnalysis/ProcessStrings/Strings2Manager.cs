/*
 * Fetches the strings of one process. GetStringsFromMemory builds a Strings2Request with the
 * GetStringsFromProcess command and the PID, and hands it to Strings2Helper together with the
 * injected MemoryAnalysisManaged instance. It then copies the returned Strings into an array. Any
 * exception, including a null Strings list reaching ToArray, is logged and returned as null, so
 * callers must read null as failure rather than as an empty process.
 */
using System;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public class Strings2Manager : IStrings2Manager
    {
        static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        readonly MemoryAnalysisManaged m_memoryAnalysisManaged;

        public Strings2Manager(MemoryAnalysisManaged memoryAnalysisManaged)
        {
            m_memoryAnalysisManaged = memoryAnalysisManaged;
        }

        public string[] GetStringsFromMemory(int pID)
        {
            try
            {
                var request = new Strings2Request();
                request.Command = Strings2CommandsEnum.GetStringsFromProcess;
                request.ProcessID = pID;
                var result = Strings2Helper.GetStringsFromProcess(m_memoryAnalysisManaged, request)
                    .Strings.ToArray();
                return result;
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "GetStringsFromMemory Strings2Manager");
                return null;
            }
        }
    }
}
