/*
 * Working-set multipliers: 1048576 is 1024 × 1024, one megabyte in bytes, and the all-levels
 * default is 1.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis
{
    public static class YaraConstants
    {
        public const int WORKING_SET_MUL_DEFAULT = 1048576; //1 Mb
        public const int WORKING_SET_MUL_DEFAULT_ALL_LEVELS = 1;
    }
}
