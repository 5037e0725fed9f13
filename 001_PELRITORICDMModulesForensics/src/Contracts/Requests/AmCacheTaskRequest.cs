/*
 * Parameterless request type; an instance carries no data beyond its type.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
    public class AmCacheTaskRequest
    {
        public AmCacheTaskRequest()
        {
        }
    }
}
