/*
 * Request bundling YARA options and working-set sizing values for one memory analysis run. It has
 * no constructor, so every flag starts false, every number starts at zero and YaraConfigBase64
 * starts null. A caller must set TimeoutSeconds explicitly, or it stays 0.
 * DefaultMaximumWorkingSetFactorBytes is a ulong while the WorkingSetMul values are int, so moving
 * values between them needs an explicit cast.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class MemoryAnalysisTaskRequest
    {
        public string YaraConfigBase64 { get; set; }

        public int TimeoutSeconds { get; set; }

        public bool IsOverrideYaraConfig { get; set; }

        public bool IsFastMatch { get; set; }

        public bool IsShowMetaData { get; set; }

        public bool IsShowStrings { get; set; }

        public bool IsProcessStringsFilterDisabled { get; set; }

        public bool IsOverrideYaraWorkingSetConfig { get; set; }

        public ulong DefaultMaximumWorkingSetFactorBytes { get; set; }

        public int WorkingSetMulDefault { get; set; }

        public int WorkingSetMulDefaultLv1Bytes { get; set; }

        public int WorkingSetMulDefaultLv2Bytes { get; set; }

        public int WorkingSetMulDefaultLv3Bytes { get; set; }

        public int WorkingSetMulDefaultWScriptBytes { get; set; }

        public int WorkingSetMulDefaultConHostBytes { get; set; }
    }
}
