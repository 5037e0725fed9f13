/*
 * Flat snapshot of one cached Kerberos ticket, built from a native KERB_TICKET_CACHE_INFO_EX.
 * FILETIME values become DateTime, native name strings are joined as name@realm, and the server
 * principal is split into a service part and a server part. A failure during conversion is logged
 * and leaves the properties not yet assigned at their defaults, so a partly filled object can
 * result. ToString formats every field for logging and returns a fixed text if formatting fails.
 */
using System;
using CALSAVO.RemoteAgent.Common.Utils.LSA;
using CALSAVO.RemoteAgent.Common.Logger;
using System.Reflection;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class KerberosData
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public KerberosData()
        {
        }

        public KerberosData(KERB_TICKET_CACHE_INFO_EX cacheInfo, string userSession, string logonID)
        {
            try
            {
                // FromFileTime turns the 100-nanosecond FILETIME counts into local time.
                RenewTime = DateTime.FromFileTime(cacheInfo.RenewTime);
                StartTime = DateTime.FromFileTime(cacheInfo.StartTime);
                EndTime = DateTime.FromFileTime(cacheInfo.EndTime);
                Client = string.Format("{0}@{1}", cacheInfo.ClientName.PtrToString(), cacheInfo.ClientRealm.PtrToString());

                string a = string.Format("{0}@{1}", cacheInfo.ServerName.PtrToString(), cacheInfo.ServerRealm.PtrToString());
                Service = a.Split('/')[0];
                Server = a.Replace(string.Format("{0}/", Service), string.Empty);
                KdcCalled = string.Empty;
                UserSession = userSession;
                LogonID = logonID;
                // Any service name containing krbtgt is labelled TGT; every other ticket is
                // labelled TGS.
                Type = Service.Contains("krbtgt") ? "TGT" : "TGS";
            }
            catch (Exception e)
            {
                s_log.Error("KerberosData::err[{0}]", e.Message);
            }
        }

        public string Client { get; set; }

        public string Server { get; set; }

        public string Service { get;  set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public DateTime? RenewTime { get; set; }

        public string LogonID { get; set; }

        public string UserSession { get; set; }

        public string KdcCalled { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            try
            {
                // The StartTimeUTC slot shows DateTime.MinValue when StartTime has no value.
                return string.Format("Ticket Info : Client[{0}], Server[{1}], Service[{2}], StartTime[{3}]," +
                    " EndTime[{4}], RenewTime[{5}], LogonID[{6}], UserSession[{7}], KdcCalled[{8}], Type[{9}], StartTimeUTC[{10}]",
                    Client, 
                    Server, 
                    Service, 
                    StartTime, 
                    EndTime, 
                    RenewTime, 
                    LogonID, 
                    UserSession, 
                    KdcCalled, 
                    Type, 
                    StartTime.HasValue ? StartTime.Value.ToUniversalTime() : DateTime.MinValue);
            }
            catch (Exception exc)
            {
                s_log.ErrorFormat("Ticket Info : ToString : Error[{0}]", exc.ToString());
                return "Ticket Info :  Error";
            }
        }
    }
}
