/*
 * Wraps a YaraCompiler so callers can request YARA match strings without handling failures
 * themselves. The constructor stores the config and, unless it is null, calls Start. Start checks
 * the configuration, creates the compiler and records whether StartYara succeeded.
 * GetYaraMatchingStrings queries the compiler only after a successful start and turns every
 * failure into an empty list. Dispose releases the compiler only when it was started. Construction
 * must come before any query, and disposal ends the adapter's use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData
{
    public class MemoryAnalysisYaraCommandAdapter : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MemoryAnalysisYaraConfig m_yaraConfig;
        /// <summary>
        /// Created in Start, and only after the configuration check has passed.
        /// </summary>
        private YaraCompiler m_yaraCompiler;
        /// <summary>
        /// Set only from the return value of StartYara; it stays false for a null config, a bad
        /// configuration or any exception. While false, queries return empty lists and Dispose does
        /// nothing.
        /// </summary>
        private bool m_isYaraStarted;

        public MemoryAnalysisYaraCommandAdapter(MemoryAnalysisYaraConfig yaraConfig)
        {
            m_yaraConfig = yaraConfig;
            // The config is stored before this check, so a null config leaves the adapter
            // permanently in the not-started state.
            if (yaraConfig == null)
            {
                s_log.Debug("YaraPipe Turned Off");
                return;
            }

            Start();
        }

        public IEnumerable<string> GetYaraMatchingStrings(MemoryAnalysisYaraEnum command, YaraMatchRequestOptions options)
        {
            // This is the result when the adapter is not started: callers get an empty list rather
            // than null.
            IEnumerable<string> yaraConnectResult = new List<string>();

            if (m_isYaraStarted)
            {
                // On failure the out value is null, so a fresh empty list is returned in its
                // place.
                if (!TryGetYaraMatchingStrings(command, options, out yaraConnectResult))
                {
                    return new List<string>();
                }

                // Reached, and logged, only after a successful match.
                s_log.InfoFormat("pid[{0}]::command:[{1}]", options.PID, command);
            }

            return yaraConnectResult;
        }

        private bool TryGetYaraMatchingStrings(MemoryAnalysisYaraEnum command, YaraMatchRequestOptions options, out IEnumerable<string> matches)
        {
            // Assigned before the try, so every false return, including the one from the catch
            // block, leaves matches null.
            matches = null;
            try
            {
                s_log.Debug("Start::Yara::MatchRequest");
                var yaraRequest = new MemoryAnalysisYaraRequest(command, options);
                // A null response, a Success value of false and a thrown exception all end as
                // false; exceptions are logged and not rethrown.
                MemoryAnalysisYaraResponse memoryAnalysisYaraResponse = m_yaraCompiler.ExecuteMatchCommand(yaraRequest);
                if (memoryAnalysisYaraResponse == null || !memoryAnalysisYaraResponse.Success)
                {
                    return false;
                }

                // Matches may be null even when Success is true; it is then passed on as an empty list.
                s_log.Debug("Finished Yara: allLines[{0}]", memoryAnalysisYaraResponse.Matches?.Count());
                matches = memoryAnalysisYaraResponse.Matches ?? new List<string>();
                return true;
            }
            catch (Exception ex)
            {
                s_log.Error("TryGetYaraMatchingStrings", ex);
                return false;
            }
        }

        /// <summary>
        /// Any exception from the compiler's Dispose is logged and swallowed, so a failure there
        /// does not escape this method.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_isYaraStarted && m_yaraCompiler != null)
                {
                    m_yaraCompiler.Dispose();
                    s_log.Debug("Dispose::Yara");
                }
            }
            catch (Exception ex)
            {
                s_log.Error("Error::Dispose::Yara", ex);
            }
        }

        private void Start()
        {
            try
            {
                // When validation fails, Start returns before the compiler is created, leaving
                // m_yaraCompiler null and the adapter not started.
                if (!m_yaraConfig.IsCorrectConfiguration(out string errorMessage))
                {
                    s_log.Error("Error::StartYara::BadConfiguration::{0}", errorMessage);
                    return;
                }

                m_yaraCompiler = new YaraCompiler();
                m_isYaraStarted = m_yaraCompiler.StartYara(m_yaraConfig);
                if (!m_isYaraStarted)
                {
                    s_log.Error("Error::StartYara");
                }
            }
            catch (Exception e)
            {
                // Exceptions from validation, compiler creation or StartYara are logged and
                // swallowed, so YARA startup never makes the constructor throw.
                s_log.Error(e, "Failed starting yara");
            }
        }
    }
}
