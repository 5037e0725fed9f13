namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// A session's screen: the image bytes in ImageFormat (serialised as base64).
    /// </summary>
    public class SessionData
    {
        public int SessionId { get; set; }

        public string ImageFormat { get; set; }

        public byte[] Image { get; set; }
    }
}
