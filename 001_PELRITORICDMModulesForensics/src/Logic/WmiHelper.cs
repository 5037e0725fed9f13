/*
 * Runs a WMI query over the named fields and maps each returned Message to a caller-defined record
 * via parseRecord; a null query result and any failure both return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALSAVO.RemoteAgent.Common.Logger;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Messages;

namespace PELRITOR.ICDM.Modules.Forensics.Logic
{
    public static class WmiHelper
    {
        static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IEnumerable<T> GetResults<T>(string nameSpace, string from, IEnumerable<WmiFieldInfo> fields,
            Func<CALSAVO.RemoteAgent.Common.Message, T> parseRecord, bool selectAll = false)
        {
            var results = new List<T>();
            try
            {
                var wmiMapFields = fields.Select(t => t.Name).ToArray();

                // With selectAll the column list becomes "*", yet fields is still passed to the
                // query call.
                var wmiCloumns = selectAll ? "*" : string.Join(",", wmiMapFields);

                var wmiQueryResult = WmiQuery.GetWmiQueryResults(nameSpace,
                    wmiCloumns, from, fields);

                // Callers get null here, not an empty list, so they must test for null.
                if (wmiQueryResult == null)
                {
                    return null;
                }

                foreach (var d in wmiQueryResult)
                {
                    T rec = parseRecord.Invoke(d);

                    results.Add(rec);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from parseRecord, discards records already parsed;
                // the log names the from argument.
                s_log.Error(string.Format(("Query Error: callerName[{0}]"), from), ex);
                return null;
            }

            return results;
        }
    }
}
