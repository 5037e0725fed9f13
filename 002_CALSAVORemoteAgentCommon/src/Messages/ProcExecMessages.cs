/*
 * Request and response pair for running a program. The request names a file and its argument
 * string. The response returns the exit code together with the error and output texts. Both keep a
 * parameterless constructor alongside the value constructor.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class ProcExecResponse : ResponseBase, IProcExecResponse
    {
        public ProcExecResponse() { }

        public ProcExecResponse(int exitCode, string error, string output)
        {
            ExitCode = exitCode;
            Error = error;
            Output = output;
        }

        public int ExitCode { get; set; }
        public string Error { get; set; }
        public string Output { get; set; }
		
    }

    public class ProcExecRequest : MessageBase
    {
        public ProcExecRequest() { }

        public ProcExecRequest(string filename, string args)
        {
            Filename = filename;
            Args = args;
        }

        public string Filename { get; set; }

        public string Args { get; set; }
		
    }
}
