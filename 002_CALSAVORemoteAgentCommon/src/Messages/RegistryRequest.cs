/*
 * Collects registry queries into a list that travels with the message, with a private hash set
 * alongside so AddRegistryRequestSafe can reject duplicates quickly. Each entry is checked for
 * null, an Unknown command, a hive outside RegistryHive, and a GetValue with no value property.
 * Entries that fail are logged and dropped rather than thrown. Assigning RegistryRequests directly
 * bypasses the set, so only entries added through the method are checked for duplicates.
 */
using CALSAVO.RemoteAgent.Common.Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class RegistryRequest : MessageBase
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Mirrors the entries accepted by AddRegistryRequestSafe; duplicates are judged by
        /// RegistryRequestInfo's own equality and hash code.
        /// </summary>
        private readonly HashSet<RegistryRequestInfo> m_registryRequest;

        public RegistryRequest()
            : base()
        {
            m_registryRequest = new HashSet<RegistryRequestInfo>();
            RegistryRequests =
                new List<RegistryRequestInfo>();
        }

        public IEnumerable<RegistryRequestInfo> RegistryRequests
        {
            get;
            set;
        }

        public int NumOfRequests
        {
            get
            {
                // Counts directly when the property holds a List, and materializes any other
                // sequence first. A null sequence makes ToList throw.
                return (RegistryRequests as List<RegistryRequestInfo> ?? RegistryRequests.ToList()).Count;
            }
        }
        public void AddRegistryRequestSafe(RegistryRequestInfo regInfo)
        {
            try
            {
                // validate registry request
                if (regInfo == null)
                {
                    s_log.Error("AddRegistryRequestSafe::regInfo[null]");
                    return;
                }

                if (regInfo.Command == RegistryCommandsEnum.Unknown)
                {
                    s_log.Error("AddRegistryRequestSafe::Command[Unknown]");
                    return;
                }

                // IsDefined rejects numeric hive values with no named member, such as a hive cast
                // from an arbitrary integer.
                if (!Enum.IsDefined(typeof(RegistryHive), regInfo.Hive))
                {
                    s_log.Error("AddRegistryRequestSafe::EnumNotDefined::Hive[{0}]", regInfo.Hive);
                    return;
                }

                if (regInfo.Command == RegistryCommandsEnum.GetValue &&
                    regInfo.ValueProperty == null)
                {
                    s_log.Error("AddRegistryRequestSafe::GetValueOfNullProperty::regInfo[{0}]", regInfo);
                    return;
                }

                // make sure we don't have that request already
                if (m_registryRequest.Contains(regInfo))
                {
                    s_log.Error("AddRegistryRequestSafe::AlreadyAddedThisRequest::regInfo[{0}]", regInfo);
                    return;
                }

                // saves the request for hashed use
                m_registryRequest.Add(regInfo);

                // in this case we know we don't have that request so we add it
                ((List<RegistryRequestInfo>)RegistryRequests).Add(regInfo);
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "AddRegistryRequestSafe");
            }
        }
    }
}
