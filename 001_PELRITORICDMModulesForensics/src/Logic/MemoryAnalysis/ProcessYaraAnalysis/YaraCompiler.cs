/*
 * Compiles two YARA rule sets, behaviour rules and DB rules, from a configuration, then scans a
 * running process's memory with one of them on request and returns the names of the matching
 * rules, optionally with their metadata and matched text. StartYara must run first: it creates a
 * new context and fills the two rule fields that GetMatchesFromBehaviorRule and
 * GetMatchesFromDBRule later read. ExecuteMatchCommand looks up the request's command in a table
 * built by the constructor and calls the matching scan method. Failures are logged and turned into
 * false or empty results instead of being thrown. Dispose releases the rules and the context.
 */
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using CALSAVO.RemoteAgent.Common.Logger;
using Newtonsoft.Json;
using CALSAVO.RemoteAgent.Common.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Management.Automation;
using YaraSharp;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis
{
    public class YaraCompiler : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each supported command to the method that produces its result strings;
        /// ExecuteMatchCommand logs any command missing from this table as unknown.
        /// </summary>
        private readonly Dictionary<MemoryAnalysisYaraEnum,Func<YaraMatchRequestOptions, IEnumerable<String> >> m_yaraCommandsFactoryMapper;
        /// <summary>
        /// Only read by the debug log lines in GetMatchesFromRule.
        /// </summary>
        private String m_deceptionElement;
        private readonly YSInstance m_yaraInstance;
        private YSContext m_yaraContext;
        /// <summary>
        /// Null until CompileYaraRules succeeds for this set, and again after Destruct.
        /// </summary>
        private YSRules m_yaraBehaviorRules;
        private YSRules m_yaraDBRules;
        /// <summary>
        /// Set to null by the constructor and passed as the external variables to both compiling
        /// and scanning.
        /// </summary>
        private readonly Dictionary<string, object> m_optionsDictionary;
        /// <summary>
        /// Only read by the debug log lines in GetMatchesFromRule, so it keeps its initial value.
        /// </summary>
        private MemoryAnalysisYaraEnum m_command = MemoryAnalysisYaraEnum.Unknown;

        /// <summary>
        /// A failure here is logged, not thrown, so the object can exist with a null table or
        /// instance; later calls then fail inside their own try blocks and report failure.
        /// </summary>
        public YaraCompiler()
        {
            try
            {
                m_yaraCommandsFactoryMapper = new Dictionary<MemoryAnalysisYaraEnum, Func<YaraMatchRequestOptions, IEnumerable<String> >>
                {
                    {MemoryAnalysisYaraEnum.GetBehaviorRulesMatches, GetMatchesFromBehaviorRule},
                    {MemoryAnalysisYaraEnum.GetDBRulesMatches, GetMatchesFromDBRule},
                };
                m_yaraInstance = new YSInstance();
                m_optionsDictionary = null;
            }
            catch (Exception e)
            {
                s_log.Error(e,"Ctor");
            }
        }

        /// <summary>
        /// Returns true only when the configuration passes its own check and both rule sets
        /// compile; exceptions are logged and give false.
        /// </summary>
        private bool CompileYaraRules(MemoryAnalysisYaraConfig config)
        {
            var res = false;
            try
            {
                string error;
                // An invalid configuration returns before either existing rule set is touched.
                if (config.IsCorrectConfiguration(out error) == false)
                {
                    s_log.Error("Error::CompileYaraRules::{0}",error);
                    return false;
                }

                // Compile throws on any compile error, which skips the DB rules and leaves res
                // false; behaviour rules already assigned are kept. Rules being replaced are
                // released first.
                using (var compiler = Compile(config.BehaviorRules, m_optionsDictionary))
                {
                    SafeDispose(m_yaraBehaviorRules, "m_yaraBehaviorRules");
                    m_yaraBehaviorRules = compiler.GetRules();
                }
                using (var compiler = Compile(config.DBRules, m_optionsDictionary))
                {
                    SafeDispose(m_yaraDBRules, "m_yaraDBRules");
                    m_yaraDBRules = compiler.GetRules();
                }
                res = true;
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::CompileYaraRules::ex[{0}]", ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// The caller owns the returned compiler and must dispose it; CompileYaraRules takes the
        /// rules from it inside a using block.
        /// </summary>
        internal YSCompiler Compile(string rules, Dictionary<string, object> externalVars)
        {
            // The same external variables go to both the constructor and TryAddRules.
            YSCompiler compiler = new YSCompiler(externalVars);
            compiler.TryAddRules(rules, externalVars);
            using (var errors = compiler.GetErrors())
            {
                using (var warnings = compiler.GetWarnings())
                {
                    // A clean compile returns at once; otherwise errors are logged first, then
                    // thrown after the compiler is released, and warnings alone only get logged.
                    if (errors.IsEmpty() && warnings.IsEmpty())
                        return compiler;
                    foreach (KeyValuePair<string, List<string>> kvp in errors.Dump())
                    {

                        s_log.Error("ERROR:FROM::YARA::error[{0}][{1}]", kvp.Key, String.Join(",", kvp.Value.ToArray()));
                    }
                    // With warnings but no errors, execution falls through: the warnings are
                    // logged and the compiler is still returned.
                    if (!errors.IsEmpty())
                    {
                        compiler.Dispose();
                        throw new Exception("YSCompiler::FailedToCompile");
                    }
                    foreach (KeyValuePair<string, List<string>> kvp in warnings.Dump())
                    {
                        s_log.Info("Warn:FROM::YARA::warning[{0}][{1}]", kvp.Key, String.Join(",", kvp.Value.ToArray()));
                    }
                }
            }
            return compiler;
        }

        /// <summary>
        /// Adds one entry for each matched string, placed after the rule's own entry. For example,
        /// rule A with two hits gives ["A", "hit1", "hit2"].
        /// </summary>
        private static void ShowStrings(YSMatches yaraMatches,ref List<string> results)
        {
            foreach (KeyValuePair<string, List<YSMatch>> kvp in yaraMatches.Matches)
            {
                foreach (YSMatch m in kvp.Value)
                {
                    // Matched bytes are read as UTF-8; stripping NULs leaves readable text when the
                    // match was UTF-16 (wide) text.
                    string text = Encoding.UTF8.GetString(m.Data);
                    text = text.Replace("\0", String.Empty);
                    results.Add(text);
                }
            }
        }


        /// <summary>
        /// Appends the rule's metadata to result in brackets, keys in the dictionary's enumeration
        /// order. For example, "R1" with author=x and score=5 becomes R1 [author="x",score="5"].
        /// </summary>
        private static string GetMetasDescription(YSMatches yaraMatch,String result)
        {
            Dictionary<string, object> metas = yaraMatch.Rule.Meta;
            // Every value is formatted through String.Format and quoted, even numbers.
            string[] metaList = metas.Keys.Select((t) => { return String.Format("{0}=\"{1}\"", t, metas[t]); }).ToArray();
            string metaDesc = String.Format("[{0}]", String.Join(",", metaList));
            result = String.Format("{0} {1}", result, metaDesc);
            return result;
        }

        /// <summary>
        /// Must succeed before match commands can find compiled rules; calling it again replaces
        /// the context and the rules.
        /// </summary>
        public bool StartYara(MemoryAnalysisYaraConfig config)
        {
            try
            {
                // Each call releases the previous context before creating a new one.
                SafeDispose(m_yaraContext, "m_yaraContext");
                m_yaraContext = new YSContext();
                return CompileYaraRules(config);
            }
            catch (Exception e)
            {
                s_log.Error(e, "failed starting Yara");
                return false;
            }
        }

        /// <summary>
        /// The response always has a non-null Matches, at worst an empty list. Success is false
        /// only for an unknown command or an exception here, since scan errors are caught inside
        /// GetMatchesFromRule.
        /// </summary>
        public MemoryAnalysisYaraResponse ExecuteMatchCommand(MemoryAnalysisYaraRequest req)
        {
            var success = false;
            IEnumerable<String> results = new List<string>();
            try
            {
                Func<YaraMatchRequestOptions, IEnumerable<string>> factoryFunc;
                // The command decides which rule set is used: behaviour or DB.
                if (m_yaraCommandsFactoryMapper.TryGetValue(req.Command, out factoryFunc))
                {
                    results = factoryFunc.Invoke(req.MatchRequestOptions);
                    success = true;
                }
                else
                {
                    s_log.Error("ExecuteMatchCommand::Unknown::[{0}]", req.Command);
                }
            }
            catch (Exception e)
            {
                s_log.Error(e, "ERROR::ExecuteMatchCommand");
            }
            return new MemoryAnalysisYaraResponse
            {
                Matches = results,
                Success = success
            };
        }

        /// <summary>
        /// Scans the process given by options.PID with a timeout and builds one entry per matching
        /// rule, optionally followed by its strings. If an exception occurs, it is logged and the
        /// entries collected so far are returned.
        /// </summary>
        internal List<string> GetMatchesFromRule(YSRules rules, YaraMatchRequestOptions options)
        {
            var res = new List<string>();
            try
            {
                s_log.Debug("Start::YaraCommands::Success::IsShowStrings:[{0}]::decElement:[{1}]::pID:[{2}]::command:[{3}]"
                    , options.IsShowStrings, m_deceptionElement, options.PID, m_command);
                var yaraMatches = m_yaraInstance.ScanProcess(options.PID, rules, m_optionsDictionary, options.TimeoutSeconds);
                foreach (var yaraMatch in yaraMatches)
                {
                    // Each entry starts with the rule's identifier; metadata, when requested, goes
                    // onto the same entry.
                    var result = yaraMatch.Rule.Identifier;
                    if (options.IsShowMetaData)
                    {
                        result = GetMetasDescription(yaraMatch, result);
                    }
                    res.Add(result);
                    if (options.IsShowStrings)
                        ShowStrings(yaraMatch,ref res);
                }
                // The scan results are emptied once their text has been copied into res.
                yaraMatches.Clear();
                yaraMatches = null;
                s_log.Debug("Finish::YaraCommands::Success::IsShowStrings:[{0}]::decElement:[{1}]::pID:[{2}]::command:[{3}]"
                    , options.IsShowStrings, m_deceptionElement, options.PID, m_command);
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::ExecuteYaraRule::PID:{0}", options.PID);
            }
            return res;
        }

        /// <summary>
        /// Uses whatever behaviour rules the last successful StartYara left in place.
        /// </summary>
        public List<string> GetMatchesFromBehaviorRule(YaraMatchRequestOptions options)
        {
            return GetMatchesFromRule(m_yaraBehaviorRules, options);
        }

        /// <summary>
        /// Uses whatever DB rules the last successful StartYara left in place.
        /// </summary>
        public List<string> GetMatchesFromDBRule(YaraMatchRequestOptions options)
        {
            return GetMatchesFromRule(m_yaraDBRules, options);
        }

        /// <summary>
        /// Releases the DB rules, the behaviour rules and then the context, setting each field to
        /// null so that a second call disposes nothing twice. SafeDispose catches its own
        /// exceptions, so this normally returns true.
        /// </summary>
        private bool Destruct()
        {
            bool res = false;
            try
            {
                SafeDispose(m_yaraDBRules, "m_yaraDBRules");
                m_yaraDBRules = null;
                SafeDispose(m_yaraBehaviorRules, "m_yaraBehaviorRules");
                m_yaraBehaviorRules = null;
                SafeDispose(m_yaraContext, "m_yaraContext");
                m_yaraContext = null;
                s_log.Debug("YaraCommands::Success::Dispose");
                res = true;
            }
            catch (Exception e)
            {
                s_log.Error(e, "ERROR::YaraCommands::Dispose");
            }
            return res;
        }

        /// <summary>
        /// Null is skipped, and an exception from Dispose is logged instead of thrown, so one
        /// failed release does not stop the ones after it.
        /// </summary>
        private void SafeDispose(IDisposable toDispose,string name)
        {
            try
            {
                toDispose?.Dispose();
            }
            catch (Exception e)
            {
                s_log.Error(e, String.Format("ERROR::YaraCommands::SafeDispose::[{0}]", name));
            }
        }

        /// <summary>
        /// Can be called more than once, since Destruct sets the fields to null after releasing
        /// them.
        /// </summary>
        public void Dispose()
        {
            Destruct();
            GC.SuppressFinalize(this);
        }
    }
}
