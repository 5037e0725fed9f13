namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// StartYara and DisposeYara bracket the match commands. Numbering differs from
    /// MemoryAnalysisYaraEnum, where behavior is 1 and DB is 2, so values cannot be cast between
    /// them.
    /// </summary>
    public enum YaraCommandsEnum
    {
        /// <summary>
        /// Initialize YaraICDM
        /// </summary>
        StartYara = 0,

        /// <summary>
        /// Dispose YaraICDM resources
        /// </summary>
        DisposeYara = 1,

        /// <summary>
        /// Get the list of matches in the memory - behavior
        /// </summary>
        GetBehaviorRulesMatches = 2,

        /// <summary>
        /// Get the list of matches in the memory - db
        /// </summary>
        GetDBRulesMatches = 3,

        /// <summary>
        /// Get the list of matches in the memory - deception
        /// </summary>
        GetDeceptionRulesMatches = 4,

        /// <summary>
        /// For invalid commands or exceptions
        /// </summary>
        Unknown = 999
    }
}
