/*
 * Holds the operating-system architecture, version, system drive letter and memory size read by
 * SystemInfoHelper, and compares the stored version with given version strings.
 */
using System;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.SystemInfo
{
    public class WMISysInfoEntity
    {
        private const string OS_Arch_64Bit = "64-bit";

        public WMISysInfoEntity(string osarchitecture, string version, char? mainDrive)
        {
            this.OSArchitecture = osarchitecture;
            this.Version = version;
            this.MainDrive = mainDrive;
            // Exact, case-sensitive match; any other architecture text, including null, gives
            // false.
            this.Is64Bit = this.OSArchitecture == OS_Arch_64Bit;
        }

        public char? MainDrive { get; private set; }

        public string OSArchitecture { get; private set; }
        public string Version { get; private set; }

        public bool Is64Bit { get; private set; }

        public ulong TotalMemoryKB { get; set; }

        /// <summary>
        /// Parses both strings with System.Version on each call, so a null or malformed string
        /// throws; "10.0.19041" against "10.0.17763" returns true.
        /// </summary>
        public bool IsHigherOrEqual(string version)
        {
            var versionLastBuild = new Version(this.Version);
            var versionObj = new Version(version);
            return versionLastBuild >= versionObj;
        }

        /// <summary>
        /// Inclusive at both ends: "6.1.7601" lies between "6.1" and "6.3".
        /// </summary>
        internal bool IsBetweenVersions(string v1, string v2)
        {
            var versionLastBuild = new Version(this.Version);
            var versionObj = new Version(v1);
            var versionObj2 = new Version(v2);


            return versionObj <= versionLastBuild &&
                   versionLastBuild <= versionObj2;
        }
    }
}
