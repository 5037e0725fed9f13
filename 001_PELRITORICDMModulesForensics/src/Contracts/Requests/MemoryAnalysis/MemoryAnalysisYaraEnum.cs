namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis
{
    /// <summary>
    /// Numbering starts at 1, not 0, so a default-valued field matches no member.
    /// </summary>
    public enum MemoryAnalysisYaraEnum
    {      
        /// <summary>
        /// Get the list of matches in the memory - behavior
        /// </summary>
        GetBehaviorRulesMatches = 1,

        /// <summary>
        /// Get the list of matches in the memory - db
        /// </summary>
        GetDBRulesMatches = 2,

        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
