/*
 * Holds the host name, pipe name and reconnection flag a client pipe is built from. Also provides
 * a helper that builds a PipeSecurity granting full control to the single account named by a SID
 * string.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using CALSAVO.RemoteAgent.Common.Logger;
using System.Reflection;
using System;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Comm
{
    public class ClientPipeParams
    {
        /// <summary>
        /// The two-argument form sets RetryReconnection to false.
        /// </summary>
        public ClientPipeParams(string hostname, string pipename)
            : this(hostname, pipename, false)
        {
        }

        public ClientPipeParams(string hostname, string pipename, bool retryReconnection)
        {
            Hostname = hostname;
            PipeName = pipename;
            RetryReconnection = retryReconnection;
        }

        public string Hostname { get; private set; }

        public string PipeName { get; private set; }

        public bool RetryReconnection { get; private set; }
    }

    internal class PipeHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // creates effictive security - for that user only
        public static PipeSecurity GetPipeSecurity(string userSID)
        {
            // Any failure, such as a malformed SID string, is logged and returns null, so callers
            // must handle a null PipeSecurity.
            try
            {
                var sid = new SecurityIdentifier(userSID);
                var pipeSecurity = new PipeSecurity();

                // Only this one Allow rule is added, so the SID is the only account the security
                // object lists.
                pipeSecurity.AddAccessRule(new PipeAccessRule(sid,
                    PipeAccessRights.FullControl, AccessControlType.Allow));

                return pipeSecurity;
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "failed create SID[{0}]", userSID);
                return null;
            }
        }
    }
}
