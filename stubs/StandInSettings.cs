// Stand-in support: where the stand-ins in stubs/ find their data. They read the same settings
// file as EnvironmentManager (Key=Value lines next to the assemblies); a test or the host may point
// SettingsFile elsewhere.
using System;
using System.IO;

namespace StandIns
{
    public static class StandInSettings
    {
        public static string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.settings");

        /// <summary>The value of key as a full path (relative to the settings file), or null.</summary>
        public static string GetPath(string key)
        {
            if (!File.Exists(SettingsFile))
            {
                return null;
            }
            foreach (string line in File.ReadAllLines(SettingsFile))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(SettingsFile)), line.Substring(separator + 1).Trim());
                }
            }
            return null;
        }
    }
}
