using System;
using System.Collections.Generic;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis;
using YaraSharp;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Compiles the configuration's rules on StartYara, matches them against a process on the match
    /// commands and releases them on DisposeYara. Behaviour and DB rules go through YaraCompiler,
    /// which also compiles and matches the deception rules. The compiled rules outlive the command
    /// object, which the module task makes anew for every job of a batch.
    /// </summary>
    public class YaraCommands : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static YaraCompiler s_yaraCompiler;
        private static YSRules s_yaraDeceptionRules;
        private readonly Dictionary<YaraCommandsEnum, Func<YaraRequest, IEnumerable<string>>> m_yaraCommandsFactoryMapper;

        public YaraCommands()
        {
            m_yaraCommandsFactoryMapper = new Dictionary<YaraCommandsEnum, Func<YaraRequest, IEnumerable<string>>>
            {
                {YaraCommandsEnum.GetBehaviorRulesMatches, req => s_yaraCompiler.GetMatchesFromBehaviorRule(req.MatchRequestOptions)},
                {YaraCommandsEnum.GetDBRulesMatches, req => s_yaraCompiler.GetMatchesFromDBRule(req.MatchRequestOptions)},
                {YaraCommandsEnum.GetDeceptionRulesMatches, req => s_yaraCompiler.GetMatchesFromRule(s_yaraDeceptionRules, req.MatchRequestOptions)},
            };
        }

        public ResponseBase Execute(MessageBase msg)
        {
            var req = (YaraRequest)msg;
            var res = new YaraResponse { Command = req.Command, Matches = new List<string>() };
            try
            {
                Func<YaraRequest, IEnumerable<string>> func;
                if (req.Command == YaraCommandsEnum.StartYara)
                {
                    res.Success = StartYara(req);
                }
                else if (req.Command == YaraCommandsEnum.DisposeYara)
                {
                    DisposeYara();
                    res.Success = true;
                }
                else if (m_yaraCommandsFactoryMapper.TryGetValue(req.Command, out func))
                {
                    // Before StartYara there is no compiler, and the call throws into the catch below.
                    res.Matches = func.Invoke(req);
                    res.Success = true;
                }
                else
                {
                    s_log.Error("YaraCommands::Unknown::[{0}]", req.Command);
                }
            }
            catch (Exception e)
            {
                s_log.Error(e, "ERROR::YaraCommands::[{0}]", req.Command);
            }
            return res;
        }

        private static bool StartYara(YaraRequest req)
        {
            string error;
            if (!req.IsValid(out error))
            {
                s_log.Error("Error::StartYara::{0}", error);
                return false;
            }
            DisposeYara();
            s_yaraCompiler = new YaraCompiler();
            if (!s_yaraCompiler.StartYara(new MemoryAnalysisYaraConfig { BehaviorRules = req.YaraConfig.BehaviorRules, DBRules = req.YaraConfig.DBRules }))
            {
                return false;
            }
            using (var compiler = s_yaraCompiler.Compile(req.YaraConfig.DeceptionRules, null))
            {
                s_yaraDeceptionRules = compiler.GetRules();
            }
            return true;
        }

        private static void DisposeYara()
        {
            s_yaraDeceptionRules?.Dispose();
            s_yaraDeceptionRules = null;
            s_yaraCompiler?.Dispose();
            s_yaraCompiler = null;
        }

        /// <summary>
        /// The rules stay compiled for the next job; DisposeYara releases them.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
