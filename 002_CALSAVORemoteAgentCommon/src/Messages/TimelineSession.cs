namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// One Terminal Services session: State is the WTS_CONNECTSTATE_CLASS name.
    /// </summary>
    public class TimelineSession
    {
        public int SessionId { get; set; }

        public string WinStationName { get; set; }

        public string State { get; set; }

        public string UserName { get; set; }
    }
}
