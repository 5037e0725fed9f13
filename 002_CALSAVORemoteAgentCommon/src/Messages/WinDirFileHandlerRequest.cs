/*
 * A request naming one file by RelativePath, with no other fields.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WinDirFileHandlerRequest : MessageBase
    {
        public string RelativePath { get; set; }
    }
}
