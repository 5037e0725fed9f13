/*
 * Request pairing a file name with an argument string; the two-argument constructor sets both,
 * while the parameterless one leaves both null.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class ProcessExecutionModuleTaskRequest
    {
        public ProcessExecutionModuleTaskRequest()
        {
        }

        public ProcessExecutionModuleTaskRequest(string filename, string args)
        {
            Filename = filename;
            Args = args;
        }

        public string Filename { get; set; }

        public string Args { get; set; }
    }
}
