// Stand-in for YaraSharp (the .NET wrapper of libyara), which is not served here: the compiler side.
// Only what YaraCompiler calls. A rule text is read for just its rule names, their meta
// (key = "text" / number / true / false) and their literal text strings ($name = "text");
// conditions, tags, hex strings, regular expressions and modifiers are not evaluated.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace YaraSharp
{
    public class YSCompiler : IDisposable
    {
        static readonly Regex s_rule = new Regex(@"\brule\s+(\w+)[^{]*\{");
        static readonly Regex s_meta = new Regex(@"\bmeta\s*:(.*?)(?=\bstrings\s*:|\bcondition\s*:|$)", RegexOptions.Singleline);
        static readonly Regex s_metaItem = new Regex(@"(\w+)\s*=\s*(?:""((?:[^""\\]|\\.)*)""|(-?\d+)|(true|false))");
        static readonly Regex s_strings = new Regex(@"\bstrings\s*:(.*?)(?=\bcondition\s*:|$)", RegexOptions.Singleline);
        static readonly Regex s_stringItem = new Regex(@"(\$\w*)\s*=\s*""((?:[^""\\]|\\.)*)""");

        readonly List<YSRule> m_rules = new List<YSRule>();
        readonly YSReport m_errors = new YSReport();

        public YSCompiler(Dictionary<string, object> externalVariables)
        {
        }

        public bool TryAddRules(string rules, Dictionary<string, object> externalVariables)
        {
            MatchCollection heads = s_rule.Matches(rules ?? string.Empty);
            if (heads.Count == 0)
            {
                m_errors.Add("rules", "no rule found");
            }
            for (int i = 0; i < heads.Count; i++)
            {
                int end = i + 1 < heads.Count ? heads[i + 1].Index : rules.Length;
                string body = rules.Substring(heads[i].Index + heads[i].Length, end - heads[i].Index - heads[i].Length);
                var rule = new YSRule { Identifier = heads[i].Groups[1].Value };
                foreach (Match item in s_metaItem.Matches(s_meta.Match(body).Groups[1].Value))
                {
                    rule.Meta[item.Groups[1].Value] = item.Groups[2].Success ? Encoding.UTF8.GetString(Unescape(item.Groups[2].Value))
                        : item.Groups[3].Success ? (object)long.Parse(item.Groups[3].Value) : bool.Parse(item.Groups[4].Value);
                }
                foreach (Match item in s_stringItem.Matches(s_strings.Match(body).Groups[1].Value))
                {
                    rule.Strings.Add(new KeyValuePair<string, byte[]>(item.Groups[1].Value, Unescape(item.Groups[2].Value)));
                }
                m_rules.Add(rule);
            }
            return m_errors.IsEmpty();
        }

        /// <summary>The bytes of a literal: \" \\ \n \r \t and \xHH escapes, other text as UTF-8.</summary>
        static byte[] Unescape(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
                }
                else if (text[++i] == 'x' && i + 2 < text.Length)
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)(text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i] == 't' ? '\t' : text[i]));
                }
            }
            return bytes.ToArray();
        }

        public YSReport GetErrors()
        {
            return m_errors;
        }

        /// <summary>Nothing is checked that could warn, so there are never warnings.</summary>
        public YSReport GetWarnings()
        {
            return new YSReport();
        }

        public YSRules GetRules()
        {
            return new YSRules(m_rules);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The compiler's errors (or warnings), by where they were found.</summary>
    public class YSReport : IDisposable
    {
        readonly Dictionary<string, List<string>> m_messages = new Dictionary<string, List<string>>();

        internal void Add(string where, string message)
        {
            if (!m_messages.ContainsKey(where))
                m_messages[where] = new List<string>();
            m_messages[where].Add(message);
        }

        public bool IsEmpty()
        {
            return m_messages.Count == 0;
        }

        public Dictionary<string, List<string>> Dump()
        {
            return m_messages;
        }

        public void Dispose()
        {
        }
    }

    public class YSRules : IDisposable
    {
        internal YSRules(List<YSRule> rules)
        {
            Rules = rules;
        }

        internal List<YSRule> Rules { get; private set; }

        public void Dispose()
        {
            Rules = new List<YSRule>();
        }
    }

    public class YSRule
    {
        public string Identifier { get; internal set; }

        public Dictionary<string, object> Meta { get; } = new Dictionary<string, object>();

        internal List<KeyValuePair<string, byte[]>> Strings { get; } = new List<KeyValuePair<string, byte[]>>();
    }

    /// <summary>No libyara context is needed here.</summary>
    public class YSContext : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
