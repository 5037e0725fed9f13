/*
 * Options for matching one process by PID, with a timeout in seconds and flags for fast matching
 * and for showing metadata and strings.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class YaraMatchRequestOptions
    {
        public YaraMatchRequestOptions()
        {
        }

        public YaraMatchRequestOptions(int pID)
        {
            PID = pID;
            // The parameterless constructor leaves the timeout at zero.
            TimeoutSeconds = 120;//because new process could be async.
        }

        public int PID { get; set; }

        public int TimeoutSeconds { get; set; }

        public bool IsFastMatch { get; set; }

        public bool IsShowMetaData { get; set; }

        public bool IsShowStrings { get; set; }
    }
}
