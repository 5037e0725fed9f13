/*
 * Entity of four string properties for a logon session; all of them, StartTime included, are plain
 * strings with no parsing, and each starts null.
 */
namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.PassTheHash
{
    public class LogonSessionEntity
    {
        public LogonSessionEntity()
        {
        }

        public string LogonID { get; set; }

        public string AuthenticationPackage { get; set; }

        public string LogonType { get; set; }

        public string StartTime { get; set; }
    }
}
