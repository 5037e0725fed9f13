/*
 * Answers registry queries from the local machine's registry. GetRegistryResponse passes each
 * non-null entry to Answer. Answer fills in that same entry object in place, setting whether the
 * key exists and then names or a value according to the command, and returns it for the response.
 * If answering throws, the exception is logged and the entry is added with null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using Microsoft.Win32;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    /// <summary>
    /// Answers registry requests from the local registry. A key or value that is not there is
    /// answered as absent; a request that fails is recorded without an answer.
    /// </summary>
    public static class RegistryHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Answers each request in place by its command. maxNames bounds the sub-key and value
        /// names one answer holds. The registry gives no last-modified time here, so DateModified
        /// stays null.
        /// </summary>
        public static RegistryResponse GetRegistryResponse(RegistryRequest request, int maxNames)
        {
            var response = new RegistryResponse();
            foreach (RegistryRequestInfo regInfo in request.RegistryRequests)
            {
                // Entries that the response declines through ShouldSkipAdd get no answer at all,
                // not even null.
                if (regInfo == null || response.ShouldSkipAdd(regInfo))
                {
                    continue;
                }
                try
                {
                    response.AddSafe(regInfo, Answer(regInfo, maxNames));
                }
                catch (Exception ex)
                {
                    // A failure such as a denied key still adds the entry, with null, which
                    // differs from an answered entry whose IsKeyExists is false.
                    s_log.Error(ex, "GetRegistryResponse::regInfo[{0}]", regInfo);
                    response.AddSafe(regInfo, null);
                }
            }
            return response;
        }

        private static RegistryRequestInfo Answer(RegistryRequestInfo regInfo, int maxNames)
        {
            // Hive is cast straight to RegistryHive, and an empty Path answers from the hive's
            // root.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)regInfo.Hive, RegistryView.Default))
            using (RegistryKey key = String.IsNullOrEmpty(regInfo.Path) ? baseKey :
                regInfo.Rights.HasValue ? baseKey.OpenSubKey(regInfo.Path, (RegistryRights)regInfo.Rights.Value) : baseKey.OpenSubKey(regInfo.Path))
            {
                // OpenSubKey gives null for a missing key, so the entry returns with IsKeyExists
                // false and nothing else set.
                regInfo.IsKeyExists = key != null;
                if (key == null)
                {
                    return regInfo;
                }
                switch (regInfo.Command)
                {
                    case RegistryCommandsEnum.GetValueNames:
                    case RegistryCommandsEnum.QueryValueNames:
                        // For example, 250 values with maxNames 100 give the first 100, and a
                        // maxNames of 0 or below gives none.
                        regInfo.ValueNames = key.GetValueNames().Take(maxNames).ToArray();
                        break;
                    case RegistryCommandsEnum.GetSubKeyNames:
                    case RegistryCommandsEnum.QuerySubKeys:
                        regInfo.SubKeyNames = key.GetSubKeyNames().Take(maxNames).ToArray();
                        break;
                    case RegistryCommandsEnum.GetValue:
                    case RegistryCommandsEnum.QueryValueAsString:
                        object value = key.GetValue(regInfo.ValueProperty);
                        regInfo.Value = value != null && (regInfo.IsValueAsString || regInfo.Command == RegistryCommandsEnum.QueryValueAsString) ? ValueAsString(value) : value;
                        break;
                }
                return regInfo;
            }
        }

        /// <summary>
        /// A string[] is joined with commas, so {"a","b"} gives "a,b"; a byte[] becomes
        /// dash-separated hex pairs, so {0x01,0xAB} gives "01-AB"; other values use ToString.
        /// </summary>
        private static string ValueAsString(object value)
        {
            if (value is string[])
            {
                return String.Join(",", (string[])value);
            }
            if (value is byte[])
            {
                return BitConverter.ToString((byte[])value);
            }
            return value.ToString();
        }
    }
}
