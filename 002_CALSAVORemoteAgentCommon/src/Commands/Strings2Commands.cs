/*
 * Extracts strings from process memory by sending Strings2Request commands through a dictionary to
 * handlers that share one MemoryAnalysisManaged instance. The constructor creates that instance
 * when it is given an EnvironmentManager. Execute creates it again whenever it is null, so a
 * Dispose command or a failed construction releases it only until the next request.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class Strings2Commands : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private MemoryAnalysisManaged m_memoryAnalysisManager;
        private readonly Dictionary<Strings2CommandsEnum, Func<Strings2Request, Strings2Response>> m_strings2CommandsFactoryMapper;
        /// <summary>
        /// Stays null with the parameterless constructor, so the manager created later in Execute
        /// receives a null environment.
        /// </summary>
        private readonly EnvironmentManager m_env;

        public Strings2Commands()
        {
            m_strings2CommandsFactoryMapper = new Dictionary<Strings2CommandsEnum, Func<Strings2Request, Strings2Response>>
            {
                {Strings2CommandsEnum.GetStringsFromProcess, GetStringsFromProcess},
                {Strings2CommandsEnum.Dispose, DisposeResources}
            };            
        }

        public Strings2Commands(EnvironmentManager env) : this()
        {
            try
            {
                m_env = env;
                m_memoryAnalysisManager = new MemoryAnalysisManaged(env);
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the manager stays null and Execute tries to
                // create it again on the next request.
                s_log.Error(ex, "Ctor");
            }
        }

        private Strings2Response GetStringsFromProcess(Strings2Request request)
        {
            return Strings2Helper.GetStringsFromProcess(m_memoryAnalysisManager, request);
        }

        private Strings2Response DisposeResources(Strings2Request arg)
        {
            Dispose();
            return new Strings2Response() {Command = Strings2CommandsEnum.Dispose};
        }

        public ResponseBase Execute(MessageBase msg)
        {
            // The cast and the read of Command sit outside the try, so a wrong message type or a
            // null message throws to the caller instead of being logged.
            var req = (Strings2Request) msg;
            // Prefilled with the request's command, so an unknown command or a caught exception
            // still returns a response that names that command.
            var res = new Strings2Response {Command = req.Command};
            try
            {
                s_log.Debug("Start::Strings2Commands::command[{0}]",req.Command);
                if (m_memoryAnalysisManager == null)
                {
                    m_memoryAnalysisManager = new MemoryAnalysisManaged(m_env);
                }
                Func<Strings2Request, Strings2Response> func;
                if (m_strings2CommandsFactoryMapper.TryGetValue(req.Command, out func))
                {
                    res = func.Invoke(req);
                }
                else
                {
                    s_log.Error("ExecuteMatchCommand::Unknown::[{0}]", req.Command);
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex,"ERROR::ExecuteStrings2Command");
            }
            return res;
        }

        public void Dispose()
        {
            if (m_memoryAnalysisManager != null)
            {
                m_memoryAnalysisManager.Dispose();
                m_memoryAnalysisManager = null;
            }
            s_log.Info("Strings2Commands::Success::DisposeResources");
        }
    }
}
