namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class SystemInfoTaskRequest
    {
        public SystemInfoTaskRequest()
        {
            // Defaults to the only real command, so an unset request still queries DOS devices.
            Command = SystemInfoTasksEnum.QueryDosDevice;
        }

        public SystemInfoTasksEnum Command { get; set; }

        /// <summary>
        /// Nested inside the request class, so code refers to it as
        /// SystemInfoTaskRequest.SystemInfoTasksEnum. Unknown is pinned at 999 so values added
        /// later do not shift it.
        /// </summary>
        public enum SystemInfoTasksEnum
        {
            QueryDosDevice,
            Unknown = 999
        }
    }
}
