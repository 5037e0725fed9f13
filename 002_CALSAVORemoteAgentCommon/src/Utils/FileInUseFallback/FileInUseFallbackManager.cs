/*
 * Copies a file that may be in use to a per-instance path under the Temp folder of the endpoint
 * Windows directory, and deletes that copy on Dispose. Start must be called first to record the
 * source path, because FallbackMethod reads it. TryExecuteFallbackMethod then runs the copy
 * through CopyFileInUseHelper and turns any exception into a logged false result with a null path.
 */
using System;
using System.IO;
using System.Reflection;

namespace CALSAVO.RemoteAgent.Common.Utils.FileInUseFallback
{
    public class FileInUseFallbackManager : IFileInUseFallbackManager
    {
        private static readonly Logger.ILog s_log = Logger.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
        
        private const string TEMP_FOLDER_NAME = @"Temp";

        private readonly EnvironmentManager m_envInfo;

        private readonly string m_uniqueGuid;

        private string m_fromLocalFilePath;

        public FileInUseFallbackManager(EnvironmentManager envInfo)
        {
            // The "N" format gives 32 hex digits without hyphens; this string is the copy's file
            // name, so each instance writes and deletes its own file.
            m_uniqueGuid = Guid.NewGuid().ToString("N");
            m_envInfo = envInfo;
        }

        public string LocalPathToCopiedFile
        {
            get { return Path.Combine(Path.Combine(m_envInfo.EndPointWindowsDirFullPath, TEMP_FOLDER_NAME), m_uniqueGuid); }
        }

        public bool TryExecuteFallbackMethod(out string remoteFilePath)
        {
            remoteFilePath = null;
            try
            {
                return IsValid() && FallbackMethod(out remoteFilePath);
            }
            catch (Exception e)
            {
                s_log.Error(@"FallBack Error", e);
                remoteFilePath = null;
                return false;
            }
        }

        public void Start(string localFilePath)
        {
            m_fromLocalFilePath = localFilePath;
        }

        public void Dispose()
        {
            if (File.Exists(LocalPathToCopiedFile))
            {
                File.Delete(LocalPathToCopiedFile);
            }
        }

        public bool FallbackMethod(out string copiedFilePath)
        {
            // The path is assigned before copying, so it is still returned when the copy reports
            // false.
            copiedFilePath = LocalPathToCopiedFile;
            s_log.Info(@"Start::FileInUseFallbackManager::FallbackMethod");
            var copied = MFT.CopyFileInUseHelper.CopyFileInUse(m_fromLocalFilePath, copiedFilePath);
            s_log.Info(@"End::FileInUseFallbackManager::FallbackMethod");
            return copied;
        }

        public bool IsValid()
        {
            return true;
        }
    }
}
