/*
 * Keeps only the lines inside VBScript script-block sections of a string dump. A line containing
 * "VBScript - script block", compared case-insensitively, opens a section and is kept. A line
 * matching s_reg closes the section and is itself dropped, and nothing more is kept until the next
 * opening line. A line that both opens a section and matches s_reg is dropped. Empty lines are
 * skipped, and null input returns null.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings
{
    public class FilterShellContentWScript : IFilterShellContent
    {
        /// <summary>
        /// Word characters followed by '&lt;' and digits, or the word Cancel, mark the end of a
        /// section.
        /// </summary>
        static Regex s_reg = new Regex(@"\w{1,4}<\d{1,4}|Cancel");

        public List<string> GetContentFiltered(string[] shellContent)
        {
            if (shellContent == null)
            {
                return null;
            }
            var filteredOutput = new List<string>();

            bool isValid = false;
            bool invalid = false;

            foreach (var str in shellContent)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    if (str.ToLower().Contains("VBScript - script block".ToLower()))
                    {
                        isValid = true;
                        invalid = false;
                    }

                    if (s_reg.IsMatch(str))
                    {
                        invalid = true;
                    }

                    if (invalid)
                    {
                        isValid = false;
                    }

                    if (isValid)
                    {
                        filteredOutput.Add(str);
                    }
                }
            }
            return filteredOutput;
        }
    }
}
