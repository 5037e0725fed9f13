// Stand-in for PowerShell's System.Management.Automation.WildcardPattern, which is not on this
// platform. Only the members the agent calls: a pattern of "*", "?", "[set]" and "`" escapes,
// matched against a whole name, case-sensitive as with WildcardOptions.None.
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    public sealed class WildcardPattern
    {
        private readonly Regex m_regex;

        public WildcardPattern(string pattern)
        {
            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '`' && i + 1 < pattern.Length)
                {
                    regex.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '*')
                {
                    regex.Append(".*");
                }
                else if (c == '?')
                {
                    regex.Append('.');
                }
                else if (c == '[' && pattern.IndexOf(']', i + 1) > i + 1)
                {
                    int end = pattern.IndexOf(']', i + 1);
                    regex.Append('[').Append(pattern.Substring(i + 1, end - i - 1).Replace(@"\", @"\\")).Append(']');
                    i = end;
                }
                else
                {
                    // A '[' with no later ']' falls through to here and is matched literally,
                    // whereas PowerShell rejects such a pattern as invalid.
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            m_regex = new Regex(regex.Append('$').ToString(), RegexOptions.Singleline);
        }

        public bool IsMatch(string input)
        {
            return input != null && m_regex.IsMatch(input);
        }
    }
}
