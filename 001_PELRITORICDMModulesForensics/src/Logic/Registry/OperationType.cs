/*
 * Registry operation kinds: Other is 0, Autorun is 1, and MRU is 2.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Logic.Registry
{
    public enum OperationType
    {
        Other = 0,
        Autorun,
        MRU,
    }
}
