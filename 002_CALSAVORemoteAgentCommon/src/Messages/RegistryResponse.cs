/*
 * Holds registry results in a list, with a private set of the request keys already handled.
 * AddSafe records the key before checking the value. A request whose result is null therefore
 * still counts as handled and later adds for it are skipped, while only non-null values reach the
 * list. ShouldSkipAdd lets callers test a key in advance. GetResponseAsDictionary maps each stored
 * non-null result to itself.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class RegistryResponse : ResponseBase
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly HashSet<RegistryRequestInfo> m_registryResponses;

        public IEnumerable<RegistryRequestInfo> RegistryResponses { get; set; }

        public RegistryResponse()
            : base()
        {
            RegistryResponses = new List<RegistryRequestInfo>();
            m_registryResponses = new HashSet<RegistryRequestInfo>();
        }

        /// <summary>
        /// Returns true for any key already passed to AddSafe, whether or not a value was stored
        /// for it, and logs at Info level.
        /// </summary>
        public bool ShouldSkipAdd(RegistryRequestInfo key)
        {
            if (m_registryResponses.Contains(key))
            {
                s_log.Info("AlreadyExists::ShouldSkipAdd::key[{0}]", key);
                return true;
            }
            return false;
        }

        public void AddSafe(RegistryRequestInfo key, RegistryRequestInfo value)
        {
            try
            {
                // guard against null key
                if (key == null)
                {
                    s_log.Error("AddSafe::key[null]");
                    return;
                }

                // if there is an entry we return
                if (m_registryResponses.Contains(key))
                {
                    return;
                }

                // first update the hash set
                m_registryResponses.Add(key);

                // guard against null value
                if (value == null)
                {
                    s_log.Error("AddSafe::FailedGettingResponseForRequest::request[{0}]::value[null]", key);
                    return;
                }
                ((List<RegistryRequestInfo>)RegistryResponses).Add(value);
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "AddSafe");
            }
        }

        /// <summary>
        /// Each result is both key and value, so a lookup with an equal RegistryRequestInfo returns
        /// the stored object. If two results are equal, the second Add throws, is logged, and the
        /// first entry stays.
        /// </summary>
        public Dictionary<RegistryRequestInfo, RegistryRequestInfo> GetResponseAsDictionary()
        {
            Dictionary<RegistryRequestInfo, RegistryRequestInfo> value = new Dictionary<RegistryRequestInfo, RegistryRequestInfo>();
            foreach (RegistryRequestInfo curResponse in RegistryResponses)
            {
                try
                {
                    if (curResponse == null)
                    {
                        // skip empty responses
                        continue;
                    }
                    value.Add(curResponse, curResponse);
                }
                catch (Exception exc)
                {
                    s_log.Error(exc, "ResponseDictionary");
                }
            }

            return value;
        }
    }
}
