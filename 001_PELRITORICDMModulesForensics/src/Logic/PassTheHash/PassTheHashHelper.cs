/*
 * Reads logon data through WMI. GetLoggedOnUsers returns one LogonUserEntity per
 * Win32_LoggedOnUser association, and GetLoggedOnSessions returns one LogonSessionEntity per
 * Win32_LogonSession instance. In the WMI schema, the association's Antecedent refers to an
 * account and its Dependent to a logon session, so the two results relate through the session's
 * LogonId. Both methods pass a field list and a per-message mapping delegate to
 * WmiHelper.GetResults.
 */
using CALSAVO.RemoteAgent.Common;
using CALSAVO.RemoteAgent.Common.Messages;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.PassTheHash;
using System.Collections.Generic;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.PassTheHash
{
    public static class PassTheHashHelper
    {
        #region Public Methods

        public static IEnumerable<LogonUserEntity> GetLoggedOnUsers()
        {
            string namespaceName = "root\\cimv2";
            string from = "Win32_LoggedOnUser";
            IEnumerable<WmiFieldInfo> fields = WmiFieldInfo.GetMultiple(new string[]
            {
                "Dependent",
                "__PATH",
                "Antecedent"
            });
            // Dependent and Antecedent are stored as the raw object-path strings WMI returns, not
            // split into their key values.
            return WmiHelper.GetResults<LogonUserEntity>(namespaceName, from, fields, delegate (Message t)
            {
                string dependent = t.properties["Dependent"].ToString();
                string path = t.properties["__PATH"].ToString();
                string antecedent = t.properties["Antecedent"].ToString();
                return new LogonUserEntity(dependent, path, antecedent);
            }, false);
        }

        public static IEnumerable<LogonSessionEntity> GetLoggedOnSessions()
        {
            string namespaceName = "root\\cimv2";
            string from = "Win32_LogonSession";
            IEnumerable<WmiFieldInfo> fields = WmiFieldInfo.GetMultiple(new string[]
            {
                "LogonId",
                "AuthenticationPackage",
                "LogonType",
                "StartTime"
            });
            // Every value, StartTime included, is kept as a string and not converted to a date or
            // number.
            return WmiHelper.GetResults<LogonSessionEntity>(namespaceName, from, fields, (Message t) => new LogonSessionEntity
            {
                AuthenticationPackage = t.properties["AuthenticationPackage"].ToString(),
                LogonID = t.properties["LogonId"].ToString(),
                LogonType = t.properties["LogonType"].ToString(),
                StartTime = t.properties["StartTime"].ToString()
            }, false);
        }

        #endregion
    }
}
