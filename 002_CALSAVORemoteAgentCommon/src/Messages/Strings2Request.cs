/*
 * Request naming a process by integer id, with Command defaulting to GetStringsFromProcess.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class Strings2Request : MessageBase
    {
        public Strings2Request()
        {
            Command = Strings2CommandsEnum.GetStringsFromProcess;
        }

        public Strings2CommandsEnum Command { get; set; }

        public int ProcessID { get; set; }
    }
}
