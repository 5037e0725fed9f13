/*
 * Holds the two YARA rule texts and the process name lists for memory analysis, and checks that
 * both rule texts are present. The constructor starts both name lists empty, so callers can
 * enumerate them without a null check unless a setter later assigns null.
 */
using System.Collections.Generic;

using CALSAVO.RemoteAgent.Common.Logger;


namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis
{
    public class MemoryAnalysisYaraConfig
    {
		private static readonly ILog s_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string BehaviorRules { get; set; }
        public string DBRules { get; set; }

        public IEnumerable<string> ProcessNamesToNotScan { get; set; }
        public IEnumerable<string> ProcessNamesToForceScan { get; set; }


        public MemoryAnalysisYaraConfig()
        {
            this.ProcessNamesToNotScan = new List<string>();
            this.ProcessNamesToForceScan = new List<string>();
        }

        /// <summary>
        /// Returns false when either rule text is null or empty, and appends one tag in parentheses
        /// for each missing text; with both missing the details read
        /// (BehaviorRules::Empty)(DBRules::Empty). Text of only whitespace passes.
        /// </summary>
        public bool IsCorrectConfiguration(out string badConfigDetails)
        {
            bool correctConfiguration = true;
            badConfigDetails = string.Empty;
            if (string.IsNullOrEmpty(this.BehaviorRules))
            {
                correctConfiguration = false;
                badConfigDetails = string.Format("{0}({1})", badConfigDetails, "BehaviorRules::Empty");
            }

            if (string.IsNullOrEmpty(this.DBRules))
            {
                correctConfiguration = false;
                badConfigDetails = string.Format("{0}({1})", badConfigDetails, "DBRules::Empty");
            }

            return correctConfiguration;
        }


    }
}
