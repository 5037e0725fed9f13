/*
 * Reads the RecentFileCache.bcf file under the endpoint's Windows directory and returns the file
 * paths that RecentFileCacheParser extracts from it. GetResults first tries a direct read. If that
 * throws, Fallback asks a file-in-use fallback manager for another source path and reads that
 * instead. Failures, including parser errors and errors thrown from Fallback, are logged and yield
 * null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ForensicsAPI.Utils;

using CALSAVO.RemoteAgent.Common.Utils.FileInUseFallback;

namespace CALSAVO.RemoteAgent.Common.Utils.FilesInvestigation
{
    public class RecentFileCache
    {
        private const string RFC_LOCAL_PATH_RELATIVE = @"AppCompat\Programs\RecentFileCache.bcf";
        private string m_rfcFullPath = null;
        private EnvironmentManager m_envInfo = null;
        private static readonly Logger.ILog s_log = Logger.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public RecentFileCache(EnvironmentManager envInfo)
        {
            // For example, a Windows directory of C:\Windows gives
            // C:\Windows\AppCompat\Programs\RecentFileCache.bcf.
            m_rfcFullPath = Path.Combine(envInfo.EndPointWindowsDirFullPath, RFC_LOCAL_PATH_RELATIVE);
            m_envInfo = envInfo;
        }

        public IEnumerable<string> GetResults()
        {
            try
            {
                byte[] rawBytes = null;
                try
                {
                    rawBytes = File.ReadAllBytes(m_rfcFullPath);
                }
                catch(Exception ex)
                {
                    Fallback(ex, m_envInfo, out rawBytes);
                }

                // rawBytes stays null when the fallback fails or returns an empty source path, so
                // callers get null rather than an empty sequence.
                if (rawBytes == null)
                    return null;

                RecentFileCacheParser rfcParser = new RecentFileCacheParser(rawBytes);
                return rfcParser.RecentFilePathList;
            }
            catch (Exception ex)
            {
                s_log.Error("RecentFileCache error", ex);
                return null;
            }
        }

        /// <summary>
        /// GetResults ignores the bool result and relies only on rawBytes being set.
        /// </summary>
        private bool Fallback(Exception ex, EnvironmentManager envInfo, out byte[] rawBytes)
        {
            using (IFileInUseFallbackManager lmfManager = new FileInUseFallbackManager(envInfo))
            {
                rawBytes = null;
                s_log.Info("Try Fallback RecentFileCache for error:[{0}]", ex);
                // The manager is given the target path before the fallback method is tried.
                lmfManager.Start(m_rfcFullPath);

                string src = null;
                if (lmfManager.TryExecuteFallbackMethod(out src))
                {
                    if (string.IsNullOrEmpty(src))
                        return false;
                    
                    // The copy is read inside the using block, before the manager is disposed.
                    rawBytes = File.ReadAllBytes(src);
                    return true;
                }
                else
                {
                    s_log.Error("Failed Fallback RecentFileCache.");
                    return false;
                }
            }
        }
    }
}
