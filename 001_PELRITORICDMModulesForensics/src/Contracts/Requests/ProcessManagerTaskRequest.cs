namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    /// <summary>
    /// Defaults to GetProcessInfo.
    /// </summary>
    public class ProcessManagerTaskRequest
    {
        public ProcessManagerTaskRequest()
        {
            Command = ProcessManagerTasksEnum.GetProcessInfo;
        }

        public ProcessManagerTasksEnum Command { get; set; }
    }
}
