/*
 * Result record of an exit code, error text and output text; the three-argument constructor fills
 * all three, while the parameterless one leaves ExitCode at 0 and both strings null.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class ProcessExecutionTaskResponse
    {
        public ProcessExecutionTaskResponse()
        {
        }

        public ProcessExecutionTaskResponse(int exitCode, string error, string output)
        {
            ExitCode = exitCode;
            Error = error;
            Output = output;
        }

        public int ExitCode { get; set; }

        public string Error { get; set; }

        public string Output { get; set; }
    }
}
