/*
 * Runs WMI and event log jobs, and two helpers directly, against data read from the test folder.
 * The settings point WmiDataPath at wmi, where each class is a JSON array in a file named after
 * it, and EventLogPath at events, which holds a Security log of four events. Tests that call
 * helpers without the host first set StandInSettings.SettingsFile to the test's settings file.
 */
using System;
using System.IO;
using System.Linq;
using CALSAVO.RemoteAgent.Common.Utils;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.SystemInfo;
using Xunit;

namespace Security.Tests
{
    public class WmiEventLogTests
    {
        private static TestEnvironment WithData()
        {
            var env = new TestEnvironment("WmiDataPath=wmi", "EventLogPath=events");
            Directory.CreateDirectory(Path.Combine(env.Folder, "wmi"));
            Directory.CreateDirectory(Path.Combine(env.Folder, "events", "Security"));
            // Each event gets its EventID, a UTC creation time on 2024-05-01, and one Data value
            // made of u followed by the ID.
            Func<string, string, string> ev = (id, time) => "<Event><System><EventID>" + id + "</EventID><TimeCreated SystemTime='2024-05-01T" + time + ".000Z'/></System><EventData><Data>u" + id + "</Data></EventData></Event>";
            // Four events: 4624 at 08:59:59 and at 09:00:00, 4634 at 10:00:00 and 4625 at
            // 11:00:00, so a bound of 09:00:00 splits the two 4624 events.
            File.WriteAllText(Path.Combine(env.Folder, "events", "Security", "a.xml"),
                "<Events>" + ev("4624", "08:59:59") + ev("4624", "09:00:00") + ev("4634", "10:00:00") + ev("4625", "11:00:00") + "</Events>");
            return env;
        }

        private static void Wmi(TestEnvironment env, string className, string json)
        {
            File.WriteAllText(Path.Combine(env.Folder, "wmi", className + ".json"), json);
        }

        [Fact]
        public void WmiJobsListProcessesAndDataFolderClass()
        {
            using (var env = WithData())
            {
                Wmi(env, "Win32_LogicalDisk", "[{\"DeviceID\":\"C:\",\"Size\":1},{\"DeviceID\":\"D:\",\"Size\":2}]");
                // No Win32_Process file is written, yet the current process's id is expected among
                // the results, so that class comes from the running system while Win32_LogicalDisk
                // comes from its file.
                JArray jobs = (JArray)env.Run(TestEnvironment.Request(
                    "Wmi", "{\"Namespace\":\"root\\\\cimv2\",\"From\":\"Win32_Process\",\"Fields\":[{\"Name\":\"ProcessId\"},{\"Name\":\"ParentProcessId\"}]}",
                    "Wmi", "{\"Namespace\":\"root\\\\cimv2\",\"From\":\"Win32_LogicalDisk\",\"Fields\":[{\"Name\":\"DeviceID\"}]}"))["Batch"][0]["Job"];

                var processes = jobs[0]["Data"]["messages"].Select(m => (JObject)m["properties"]).ToList();
                // Each message must carry only the requested fields, in request order.
                Assert.All(processes, p => Assert.Equal(new[] { "ProcessId", "ParentProcessId" }, p.Properties().Select(x => x.Name)));
                Assert.Contains(processes, p => (string)p["ProcessId"] == System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                Assert.Equal(new[] { "C:", "D:" }, jobs[1]["Data"]["messages"].Select(m => (string)m["properties"]["DeviceID"]));
            }
        }

        [Fact]
        public void WindowsEventLogJobReturnsMatchingEventsAndNoIdsFailsOnlyItsJob()
        {
            using (var env = WithData())
            {
                // The first job has an empty EventIDs list; it must fail alone while the second
                // job in the same batch still returns data.
                JArray jobs = (JArray)env.Run(TestEnvironment.Request(
                    "WindowsEventLog", "{\"EventIDs\":[],\"FromTime\":\"2024-05-01T09:00:00Z\"}",
                    "WindowsEventLog", "{\"EventIDs\":[\"4624\",\"4625\"],\"FromTime\":\"2024-05-01T09:00:00Z\"}"))["Batch"][0]["Job"];

                Assert.NotNull(jobs[0]["ErrorMessage"]);
                // The 4624 at 08:59:59 falls before FromTime and 4634 is not requested, so only
                // the 4624 at 09:00:00 and the 4625 remain, each with its u value as first
                // property.
                Assert.Equal(new[] { "4624:u4624", "4625:u4625" }, jobs[1]["Data"]["Events"].Select(e => e["ID"] + ":" + e["Properties"][0]["Value"]));
            }
        }

        [Fact]
        public void EventQueryTimeBoundIsTheLocalTimeGivenToTheSecond()
        {
            using (var env = WithData())
            {
                // The helper is called without the host, so it finds this test's folders only once
                // this settings file is set here.
                StandIns.StandInSettings.SettingsFile = env.SettingsFile;
                // The bound is passed as local time; the 08:59:59 event lies one second earlier
                // and must be excluded.
                var reader = WindowsEventLogHelper.GetEventReader(new DateTime(2024, 5, 1, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), new[] { "4624" });

                var first = reader.ReadEvent();
                // Comparing in UTC keeps the check independent of the machine's time zone.
                Assert.Equal(new DateTime(2024, 5, 1, 9, 0, 0, DateTimeKind.Utc), first.TimeCreated.Value.ToUniversalTime());
                Assert.Null(reader.ReadEvent());
            }
        }

        [Fact]
        public void PassTheHashJobReturnsLoggedOnUsersAndSessions()
        {
            using (var env = WithData())
            {
                Wmi(env, "Win32_LoggedOnUser", "[{\"Antecedent\":\"A\",\"Dependent\":\"D\",\"__PATH\":\"P\"}]");
                Wmi(env, "Win32_LogonSession", "[{\"LogonId\":\"999\",\"AuthenticationPackage\":\"NTLM\",\"LogonType\":3,\"StartTime\":\"20240501090000.000000+000\"}]");
                JToken data = env.Run(TestEnvironment.Request("PassTheHash", "{}"))["Batch"][0]["Job"][0]["Data"];

                JToken user = data["LogonUsers"].Single(), session = data["LogonSessions"].Single();
                Assert.Equal("A D P", user["Antecedent"] + " " + user["Dependent"] + " " + user["Path"]);
                // The mapping renames __PATH to Path and LogonId to LogonID.
                Assert.Equal("999 NTLM 3", session["LogonID"] + " " + session["AuthenticationPackage"] + " " + session["LogonType"]);
            }
        }

        [Fact]
        public void SystemInfoComesFromTheDataFolder()
        {
            using (var env = WithData())
            {
                StandIns.StandInSettings.SettingsFile = env.SettingsFile;
                // MainDrive must be taken as D from SystemDirectory, and 64-bit must set Is64Bit.
                Wmi(env, "Win32_OperatingSystem", "[{\"OSArchitecture\":\"64-bit\",\"Version\":\"10.0.19045\",\"SystemDirectory\":\"D:\\\\Windows\\\\system32\"}]");
                Wmi(env, "Win32_PhysicalMemoryArray", "[{\"MaxCapacity\":16777216}]");

                WMISysInfoEntity info = SystemInfoHelper.GetSysInfo();
                // Memory is filled by a separate call after GetSysInfo; a MaxCapacity of 16777216
                // must come back unchanged as TotalMemoryKB.
                SystemInfoHelper.FillPhysicalMemory(info);

                Assert.True(info.Is64Bit);
                Assert.Equal("10.0.19045", info.Version);
                Assert.Equal('D', info.MainDrive);
                Assert.Equal(16777216UL, info.TotalMemoryKB);
            }
        }
    }
}
