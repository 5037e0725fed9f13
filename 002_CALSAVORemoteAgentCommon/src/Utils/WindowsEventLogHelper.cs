/*
 * Opens a reader over the Security event log for events with any of the given IDs created at or
 * after a start time. GetQueryString builds the XPath filter, and GetEventReader logs the query
 * and returns the reader, or null if anything throws.
 */
using System.Diagnostics.Eventing.Reader;
using System.Reflection;
using System;
using System.Linq;
using CALSAVO.RemoteAgent.Common.Logger;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class WindowsEventLogHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string GetQueryString(string[] eventIDs, DateTime fromTime)
        {
            // A local or unspecified time is converted to UTC and written as yyyy-MM-ddTHH:mm:ss;
            // a local 14:30:05 at UTC+2 becomes ...T12:30:05.000Z once milliseconds and Z are
            // appended.
            string fromTimeParam = TimeZoneInfo.ConvertTimeToUtc(fromTime).ToString("s");
            fromTimeParam = string.Format("{0}.000Z", fromTimeParam);

            // IDs {"1","2"} become "EventID=1 or EventID=2", bracketed inside the System filter.
            string[] parts = eventIDs.Select(t => string.Format("EventID={0}", t)).ToArray();
            string oredParts = string.Join(" or ", parts);

            return string.Format("*[System[({0}) and TimeCreated[@SystemTime>='{1}']]]",
                oredParts, fromTimeParam);
        }

        public static EventLogReader GetEventReader(DateTime fromTime, string[] eventIDs)
        {
            EventLogReader logReader = null;
            try
            {
                string query = GetQueryString(eventIDs, fromTime);
                string idsStr = string.Join(",", eventIDs);
                string statusesStr = string.Format(
                    "Reading Events - Query: {0}, IDs[{1}]", query, idsStr);

                s_log.Debug(statusesStr);

                var eventLogQuery = new EventLogQuery(
                    "Security", PathType.LogName, query)
                {
                    Session = new EventLogSession()
                };

                logReader = new EventLogReader(eventLogQuery);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the caller receives null, so callers must check
                // for it.
                s_log.Error(ex.Message);
            }

            return logReader;
        }
    }
}
