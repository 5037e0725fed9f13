/*
 * Empty request type with no members; an instance carries no parameters beyond its type.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class RecentFileCacheTaskRequest
    {
        public RecentFileCacheTaskRequest()
        {
        }
    }
}
