/*
 * Carries a memory-analysis YARA command and its match options as a message, and the one
 * constructor sets both. The command picks behavior-rule or database-rule matches, or Unknown.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;

using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;


namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis
{
    public class MemoryAnalysisYaraRequest : MessageBase
    {
        public MemoryAnalysisYaraEnum Command { get; set; }
        public YaraMatchRequestOptions MatchRequestOptions { get; set; }

        public MemoryAnalysisYaraRequest(MemoryAnalysisYaraEnum command, YaraMatchRequestOptions matchRequestOptions)
        {
            this.Command = command;
            this.MatchRequestOptions = matchRequestOptions;
        }
    }
}
