/*
 * Ensures a fixed folder under the Windows temp directory exists and grants the Everyone group
 * read, write, delete and attribute rights on it, inherited by its files and subfolders. The
 * public static method builds the path from the SystemRoot environment variable, creates the
 * folder if it is absent, then hands it to the private helper, which reads the folder's access
 * list, adds one allow rule and writes it back.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PELRITOR.RemoteEPAgent.Common.Utils {
    class PermisionHelper {

        public PermisionHelper() {
        }

        private readonly static ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ALERT_LOG_FOLDER_GUID = "{86E174B0-2C59-4632-A59F-887EC0A84017}";

        public static void ChangePermisionToLogFolderToEveryoneModify() {
            string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            string dirAlertLogPath = string.Format(@"{0}\Temp\{1}", systemRoot, ALERT_LOG_FOLDER_GUID);
            try {
                var dirInfo = new DirectoryInfo(dirAlertLogPath);
                if(!dirInfo.Exists) {
                    s_log.InfoFormat("Creating dir[{0}]", dirInfo.FullName);
                    dirInfo.Create();
                }
                AddPermissionsToFolder(dirInfo, FileSystemRights.ReadData |
                    FileSystemRights.WriteData |
                    FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes |
                    FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ExecuteFile |
                    FileSystemRights.ReadAttributes |
                    FileSystemRights.WriteAttributes |
                    FileSystemRights.Delete |
                    FileSystemRights.ReadPermissions |
                    FileSystemRights.Synchronize);
            } catch(Exception ex) {
                // Any failure, such as denied folder creation or access-list changes, is logged
                // and swallowed here, so callers never receive an exception.
                s_log.Error(string.Format("ChangePermisionToLogFolderToEveryoneModify[{0}]", dirAlertLogPath), ex);
            }
        }

        private static void AddPermissionsToFolder(DirectoryInfo dir, FileSystemRights permissions) {
            s_log.InfoFormat("Change permissions. dir[{0}] permissions[{1}]", dir.FullName, permissions);

            // The rule is added to the folder's existing access list rather than replacing it, so
            // its current entries stay, and the change takes effect only once SetAccessControl
            // writes the list back.
            DirectorySecurity directorySecurity = Directory.GetAccessControl(dir.FullName);
            // WorldSid is the Everyone group, and a null domain is accepted for this well-known
            // type.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            directorySecurity.AddAccessRule(new FileSystemAccessRule(
                sid,
                permissions,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            Directory.SetAccessControl(dir.FullName, directorySecurity);

            s_log.InfoFormat("Change permissions complete. dir[{0}] permissions[{1}]", dir.FullName, permissions);
        }

    }
}
