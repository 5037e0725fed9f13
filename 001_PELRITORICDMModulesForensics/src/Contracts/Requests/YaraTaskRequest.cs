/*
 * Bundles a YARA command with its configuration and match options. The empty constructor leaves
 * Command at StartYara, the value 0, until a caller sets it.
 */
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests;


namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class YaraTaskRequest
    {
        public YaraCommandsEnum Command { get; set; }
        public YaraConfiguration YaraConfig { get; set; }
        public YaraMatchRequestOptions MatchRequestOptions { get; set; }

        public YaraTaskRequest()
        {
        }
    }
}
