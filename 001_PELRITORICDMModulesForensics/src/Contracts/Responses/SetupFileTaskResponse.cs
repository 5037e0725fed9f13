/*
 * Response holding lines of text as strings, null until set.
 */
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class SetupFileTaskResponse
    {
        public IEnumerable<string> AllFileLines { get; set; }
    }
}
