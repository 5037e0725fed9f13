using System;
using System.Collections.Generic;
using System.IO;
using CALSAVO.RemoteAgent.Common.InternalCommunication;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// The agent's environment, filled from the settings file next to the assemblies: lines of
    /// Key=Value, '#' starting a comment; relative paths are taken from the settings file's folder.
    /// </summary>
    public class EnvironmentManager
    {
        public const string SETTINGS_FILE_NAME = "Security.settings";

        public EnvironmentManager(IInternalCommunicationObjectsProvider intercomObjProvider, string settingsFile)
        {
            IntercomObjProvider = intercomObjProvider;
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(settingsFile))
            {
                foreach (string line in File.ReadAllLines(settingsFile))
                {
                    int separator = line.IndexOf('=');
                    if (line.TrimStart().StartsWith("#") || separator < 0)
                    {
                        continue;
                    }
                    settings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            string baseDir = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            string value;
            EndPointWindowsDirFullPath = settings.TryGetValue("EndPointWindowsDirFullPath", out value) ? Path.Combine(baseDir, value) : Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            LibPath = settings.TryGetValue("LibPath", out value) ? Path.Combine(baseDir, value) : AppDomain.CurrentDomain.BaseDirectory;
            IsICDMModeEnabled = settings.TryGetValue("IsICDMModeEnabled", out value) && bool.Parse(value);
        }

        public IInternalCommunicationObjectsProvider IntercomObjProvider { get; private set; }

        public string EndPointWindowsDirFullPath { get; private set; }

        public string LibPath { get; private set; }

        public bool IsICDMModeEnabled { get; private set; }

        /// <summary>
        /// The file name of a native library built for this process's bitness, e.g. NAME64.dll.
        /// </summary>
        public string FormatPlatformDLL(string name, string extension)
        {
            return string.Format("{0}{1}.{2}", name, Environment.Is64BitProcess ? "64" : "32", extension);
        }
    }
}
