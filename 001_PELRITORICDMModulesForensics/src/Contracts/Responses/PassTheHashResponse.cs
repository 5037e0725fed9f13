/*
 * Response pairing LogonSessionEntity and LogonUserEntity sequences; both stay null until a
 * producer assigns them.
 */
using System.Collections.Generic;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.PassTheHash;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class PassTheHashResponse
    {
        public IEnumerable<LogonSessionEntity> LogonSessions { get; set; }
        public IEnumerable<LogonUserEntity> LogonUsers { get; set; }
    }
}
