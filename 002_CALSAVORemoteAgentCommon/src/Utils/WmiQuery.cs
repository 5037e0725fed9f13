/*
 * Runs WQL SELECT queries against a WMI namespace, maps each result object to a Message of string
 * properties, and then maps those to typed entities. The typed GetResults overload builds the
 * field list and calls GetWmiQueryResults, which formats the query and a per-object mapper. The
 * lower GetResults then connects, searches with up to three attempts and applies that mapper. Each
 * layer logs its failures and returns null instead of throwing, and missing or unreadable fields
 * become empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;

using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Models;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class WmiQuery
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IEnumerable<Message> GetWmiQueryResults(string nameSpace, string fieldsStr, string from,
            IEnumerable<WmiFieldInfo> reqFields)
        {
            try
            {
                string queryStr = string.Format("SELECT {0} FROM {1}", fieldsStr, from);

                s_log.Debug("Start::ExecuteWMIFrom:[{0}]::Namespace:[{1}]::fieldStr[{2}]", from,
                    nameSpace, fieldsStr);

                // GetResults builds its list before returning, so errors thrown by this mapper are
                // caught and retried inside GetResults, not by the catch below.
                return GetResults(nameSpace, queryStr, (m) =>
                {
                    Message msg = new Message();

                    foreach (var fieldInfo in reqFields)
                    {
                        // A field with children holds a WMI object path; that object is fetched
                        // and the named child properties are read from it instead of the field
                        // itself.
                        if(fieldInfo.Children == null || !fieldInfo.Children.Any())
                        {
                            msg.properties[fieldInfo.Name] = GetFieldSafe(m, fieldInfo.Name);
                        }
                        else
                        {
                            using (var objFile = new ManagementObject())
                            {
                                objFile.Path = new ManagementPath(GetFieldSafe(m, fieldInfo.Name));
                                // If fetching the referenced object fails, the exception leaves
                                // the mapper and GetResults treats it as a failed query and
                                // retries.
                                objFile.Get();

                                foreach (var child in fieldInfo.Children)
                                {
                                    // Child values are stored under the child's own name, without
                                    // the parent field's name, so equal names overwrite each
                                    // other.
                                    msg.properties[child] = GetFieldSafe(objFile, child);
                                }
                            }
                        }
                    }

                    return msg;
                });
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "GetWmiQueryResults");
                return null;
            }
        }

        private static string GetFieldSafe(ManagementObject m, string fieldName)
        {
            try
            {
                // A null property value becomes an empty string; an unknown property name throws,
                // is logged, and also yields an empty string.
                return (m[fieldName] ?? string.Empty).ToString();
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "failed parsing field[{0}]", fieldName);
                return string.Empty;
            }
        }

        /// <summary>
        /// retryCount counts total attempts: with the default 3, the first two failures recurse and
        /// the third logs and returns null. Each retry starts with a fresh list, so objects mapped
        /// before a failure are discarded.
        /// </summary>
        private static IEnumerable<T> GetResults<T>(string namespc, string queryStr, Func<ManagementObject, T> parseRecord, int retryCount = 3)
        {
            var results = new List<T>();
            try
            {
                var scope = new ManagementScope(namespc);
                scope.Connect();
                var wql = new ObjectQuery(queryStr);

                using (var moq = new ManagementObjectSearcher(scope, wql))
                using (var col = moq.Get())
                {
                    foreach (ManagementObject m in col)
                    {
                        T dev = parseRecord(m);
                        results.Add(dev);
                        // Each result object is disposed right after mapping, so the mapper must
                        // copy out any values it needs.
                        m.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                --retryCount;
                if (retryCount > 0)
                {
                    return GetResults(namespc, queryStr, parseRecord, retryCount);
                }
                s_log.Error(ex, "failed executing query: {0}-{1}", namespc, queryStr);
                return null;
            }

            return results;
        }

        private static IEnumerable<T> GetResults<T>(string nameSpace, string from, 
            IEnumerable<WmiFieldInfo> fields, Func<Message, T> parseRecord, bool selectAll = false)
        {
            List<T> results = new List<T>();

            s_log.InfoFormat("Start GetResults WMI Query");
            try
            {
                // Only top-level field names go into the SELECT list; child names are read later
                // from the referenced objects.
                string[] reqfields= fields.Select(t => t.Name).ToArray();

                string fieldsStr = selectAll ? "*" : string.Join(",", reqfields);
                
                IEnumerable<Message> wmiResults = GetWmiQueryResults(nameSpace, fieldsStr, from, fields);

                // A failed query is passed on as null rather than as an empty list, so callers can
                // tell a failure from a query with no rows.
                if (wmiResults == null)
                    return null;

                foreach (var record in wmiResults)
                {
                    T entity = parseRecord(record);
                    results.Add(entity);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the caller's parseRecord, such as a missing property key, also
                // end here and yield null.
                s_log.Error(string.Format("Query GetResults Error"), ex);
                return null;
            }

            s_log.Debug("Finished GetResults WMI Query");

            return results;
        }

        /// <summary>
        /// One entity per logical disk, built from its DeviceID; null if the query fails.
        /// </summary>
        public static IEnumerable<LogicalDiskEntity> GetLogicalDisk()
        {
            return GetResults(
                "root\\cimv2",
                "Win32_LogicalDisk",
                WmiFieldInfo.GetMultiple("DeviceID"),
              (Message t) =>
              {
                  return new LogicalDiskEntity(t.properties["DeviceID"].ToString());
              }, false);
        }

        /// <summary>
        /// One entity per user profile, built from its local path. The key is "localpath" exactly
        /// as requested, because Message keys come from the field list and not from WMI's own
        /// casing.
        /// </summary>
        public static IEnumerable<LogicalDiskEntity> GetUserProfiles()
        {
            return GetResults(
                @"root\cimv2",
                "Win32_UserProfile",
                WmiFieldInfo.GetMultiple("localpath"),
              (Message t) =>
              {
                  return new LogicalDiskEntity(t.properties["localpath"].ToString());
              }, false);
        }
    }
}
