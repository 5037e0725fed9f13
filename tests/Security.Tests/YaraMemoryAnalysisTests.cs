using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessAnalysis;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis;
using Xunit;

namespace Security.Tests
{
    public class YaraMemoryAnalysisTests
    {
        static readonly string s_marker = "yara-marker-" + Guid.NewGuid().ToString("N");
        static readonly string s_rule = "rule MarkerRule { meta: description = \"test marker\" score = 5 strings: $a = \"" + s_marker + "\" condition: $a }";

        /// <summary>A sleeping child process, holding the marker in its environment when asked to.</summary>
        static Process StartSleep(bool holdsMarker, string program = "sleep")
        {
            var info = new ProcessStartInfo(program, "120") { UseShellExecute = false };
            if (holdsMarker)
            {
                info.EnvironmentVariables["YARA_TEST_MARKER"] = s_marker;
            }
            return Process.Start(info);
        }

        static string Match(int command, int pid)
        {
            return JsonConvert.SerializeObject(new { Command = command, MatchRequestOptions = new { PID = pid, TimeoutSeconds = 60, IsShowMetaData = true, IsShowStrings = true } });
        }

        [Fact]
        public void YaraMatchesTheRuleStringInTheProcessHoldingIt()
        {
            using (var env = new TestEnvironment())
            using (Process marked = StartSleep(true))
            using (Process plain = StartSleep(false))
            {
                try
                {
                    string start = JsonConvert.SerializeObject(new { Command = 0, YaraConfig = new { BehaviorRules = s_rule, DBRules = s_rule, DeceptionRules = s_rule, DeceptionElement = "x" } });
                    string empty = JsonConvert.SerializeObject(new { Command = 0, YaraConfig = new { BehaviorRules = "", DBRules = s_rule, DeceptionRules = s_rule, DeceptionElement = "x" } });
                    JArray jobs = (JArray)env.Run(TestEnvironment.Request("Yara", empty, "Yara", start, "Yara", Match(2, marked.Id),
                        "Yara", Match(2, plain.Id), "Yara", "{\"Command\":1}"))["Batch"][0]["Job"];

                    Assert.False((bool)jobs[0]["Data"]["Success"]);
                    Assert.True((bool)jobs[1]["Data"]["Success"]);
                    Assert.Equal(new[] { "MarkerRule [description=\"test marker\",score=\"5\"]", s_marker },
                        jobs[2]["Data"]["Matches"].Select(m => (string)m).Distinct());
                    Assert.Empty(jobs[3]["Data"]["Matches"]);
                    Assert.True((bool)jobs[4]["Data"]["Success"]);
                }
                finally
                {
                    marked.Kill();
                    plain.Kill();
                }
            }
        }

        [Fact]
        public void MemoryAnalysisReturnsTheRankedProcessWithItsYaraResultOnce()
        {
            using (var env = new TestEnvironment())
            {
                // A low-risk name ranks Level3, scanned by its own pass and not by the unranked one.
                string winlogon = Path.Combine(env.Folder, "winlogon.exe");
                File.Copy("/bin/sleep", winlogon);
                using (Process marked = StartSleep(true, winlogon))
                {
                    try
                    {
                        string config = YaraConfigHelper.GetYaraConfigurationBase64(new MemoryAnalysisYaraConfig { BehaviorRules = s_rule, DBRules = s_rule });
                        JToken processes = env.Run(TestEnvironment.Request("MemoryAnalysis", JsonConvert.SerializeObject(new { YaraConfigBase64 = config })))["Batch"][0]["Job"][0]["Data"]["ProcessesInfo"];

                        JToken process = processes.Single(p => (string)p["PID"] == marked.Id.ToString());
                        Assert.Equal((int)AnalysisRankLevel.Level3, (int)process["RankLevel"]);
                        Assert.StartsWith("S-1-22-1-", (string)process["Owner"]);
                        Assert.Equal("test marker", (string)process["YaraResult"]["AnalysisResults"].Single(r => (string)r["Name"] == "MarkerRule")["Description"]);
                        Assert.Contains(s_marker, process["YaraResult"]["Behaviour"].Select(b => (string)b));
                        Assert.Equal(new[] { winlogon, "120" }, process["YaraResult"]["ShellContent"].Select(b => (string)b));
                    }
                    finally
                    {
                        marked.Kill();
                    }
                }
            }
        }

        [Fact]
        public void RankingDecidesWhichPassScansEachProcess()
        {
            var processes = new[]
            {
                new MemoryAnalysisProcessEntity("cmd.exe", "10", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("forced", "11", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("skipped.exe", "12", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("conhost.exe", "13", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("small.exe", "14", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("big.exe", "15", "1", "", "", "50000000"),
                new MemoryAnalysisProcessEntity("big.exe", "16", "1", "", "", "50000000") { PPID_Name = "init" },
                new MemoryAnalysisProcessEntity("winlogon.exe", "17", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("svchost.exe", "18", "1", "", "", "1000"),
                new MemoryAnalysisProcessEntity("host.exe", "19", "1", "", "", "50000000") { LoadedModules = new HashSet<string> { @"C:\x\System.Management.Automation.dll" } },
            }.ToDictionary(p => p.PID);
            var config = new MemoryAnalysisYaraConfig { ProcessNamesToForceScan = new[] { "forced" }, ProcessNamesToNotScan = new[] { "skipped.exe" } };

            var ranked = MemoryAnalysisHelper.ProcessRankingAlgorithm(processes, config);

            Assert.Equal(new[] { "10", "11", "19" }, ranked[AnalysisRankLevel.Level1]);
            Assert.Equal(new[] { "15" }, ranked[AnalysisRankLevel.Level2]);
            Assert.Equal(new[] { "17" }, ranked[AnalysisRankLevel.Level3]);
            Assert.Equal(new[] { "14" }, ranked[AnalysisRankLevel.Level4]);
            Assert.Equal(new[] { "13" }, ranked[AnalysisRankLevel.Conhost]);
            Assert.Equal(new[] { "16", "18" }, ranked[AnalysisRankLevel.NoLevel]);
            Assert.Contains("12", MemoryAnalysisHelper.ProcessRankingAlgorithm(processes, null)[AnalysisRankLevel.Level4]);
        }

        [Fact]
        public void TranslateSIDManagerNamesTheAccountOfAKnownSID()
        {
            using (var env = new TestEnvironment())
            {
                JArray jobs = (JArray)env.Run(TestEnvironment.Request("TranslateSIDManager", "{\"SecurityIdentifier\":\"S-1-5-18\"}",
                    "TranslateSIDManager", "{\"SecurityIdentifier\":\"S-1-5-21-1-2-3-4444\"}"))["Batch"][0]["Job"];

                Assert.Equal(@"NT AUTHORITY\SYSTEM", (string)jobs[0]["Data"]["SamAccount"]);
                Assert.Null((string)jobs[1]["Data"]["SamAccount"]);
            }
        }
    }
}
