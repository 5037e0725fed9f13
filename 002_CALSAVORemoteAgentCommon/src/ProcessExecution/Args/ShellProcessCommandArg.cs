namespace CALSAVO.RemoteAgent.Common.ProcessExecution.Args
{
    /// <summary>
    /// The process whose shell content the helper reads.
    /// </summary>
    public class ShellProcessCommandArg
    {
        public uint PID { get; set; }
    }
}
