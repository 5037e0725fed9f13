// Stand-in for YaraSharp (the .NET wrapper of libyara), which is not served here: the compiler side.
// Only what YaraCompiler and YaraCommands call. Debian's libyara compiles the rule text, through the
// shim stubs/native/yarashim (libyarashim.so); its errors and warnings come back in YSReport.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace YaraSharp
{
    public class YSCompiler : IDisposable
    {
        internal const string Shim = "yarashim";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void MessageFunc(int level, int line, string message);

        [DllImport(Shim)] static extern IntPtr yarashim_compiler_create();
        [DllImport(Shim)] static extern void yarashim_compiler_destroy(IntPtr compiler);
        [DllImport(Shim)] static extern int yarashim_define_integer(IntPtr compiler, string name, long value);
        [DllImport(Shim)] static extern int yarashim_define_float(IntPtr compiler, string name, double value);
        [DllImport(Shim)] static extern int yarashim_define_boolean(IntPtr compiler, string name, int value);
        [DllImport(Shim)] static extern int yarashim_define_string(IntPtr compiler, string name, string value);
        [DllImport(Shim)] static extern int yarashim_compiler_add(IntPtr compiler, string rules, MessageFunc report);
        [DllImport(Shim)] static extern IntPtr yarashim_compiler_get_rules(IntPtr compiler);

        const int YARA_ERROR_LEVEL_ERROR = 0;

        IntPtr m_compiler;
        readonly YSReport m_errors = new YSReport();
        readonly YSReport m_warnings = new YSReport();

        /// <summary>Each external variable is defined by its type: integer, float, boolean, or else its text.</summary>
        public YSCompiler(Dictionary<string, object> externalVariables)
        {
            m_compiler = yarashim_compiler_create();
            foreach (var variable in externalVariables ?? new Dictionary<string, object>())
            {
                object value = variable.Value;
                int error = value is bool ? yarashim_define_boolean(m_compiler, variable.Key, (bool)value ? 1 : 0)
                    : value is int || value is long ? yarashim_define_integer(m_compiler, variable.Key, Convert.ToInt64(value))
                    : value is float || value is double ? yarashim_define_float(m_compiler, variable.Key, Convert.ToDouble(value))
                    : yarashim_define_string(m_compiler, variable.Key, Convert.ToString(value));
                if (error != 0)
                    m_errors.Add(variable.Key, "libyara error " + error);
            }
        }

        /// <summary>The external variables are those given to the constructor.</summary>
        public bool TryAddRules(string rules, Dictionary<string, object> externalVariables)
        {
            MessageFunc report = (level, line, message) => (level == YARA_ERROR_LEVEL_ERROR ? m_errors : m_warnings).Add("line " + line, message);
            yarashim_compiler_add(m_compiler, rules ?? string.Empty, report);
            GC.KeepAlive(report);
            return m_errors.IsEmpty();
        }

        public YSReport GetErrors()
        {
            return m_errors;
        }

        public YSReport GetWarnings()
        {
            return m_warnings;
        }

        public YSRules GetRules()
        {
            IntPtr rules = yarashim_compiler_get_rules(m_compiler);
            if (rules == IntPtr.Zero)
                throw new InvalidOperationException("the compiler holds errors");
            return new YSRules(rules);
        }

        public void Dispose()
        {
            if (m_compiler != IntPtr.Zero)
                yarashim_compiler_destroy(m_compiler);
            m_compiler = IntPtr.Zero;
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

    /// <summary>libyara's compiled rules.</summary>
    public class YSRules : IDisposable
    {
        [DllImport(YSCompiler.Shim)] static extern void yarashim_rules_destroy(IntPtr rules);

        internal YSRules(IntPtr rules)
        {
            Handle = rules;
        }

        internal IntPtr Handle { get; private set; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                yarashim_rules_destroy(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public class YSRule
    {
        public string Identifier { get; internal set; }

        public Dictionary<string, object> Meta { get; } = new Dictionary<string, object>();
    }

    /// <summary>libyara is initialised once, when the shim is loaded, so the context holds nothing.</summary>
    public class YSContext : IDisposable
    {
        /// <summary>
        /// Disposing does nothing in this stub, whereas YaraSharp's context finalizes libyara when
        /// it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
