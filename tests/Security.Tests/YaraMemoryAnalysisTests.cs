/*
 * Tests YARA matching against live child processes, the MemoryAnalysis job that ranks processes
 * and scans them, the ranking algorithm itself, the conhost shell content filter and SID
 * translation. Children are sleep processes started through StartSleep, which can plant a random
 * marker and a random digit string in their environment and arguments. s_rules holds four rules
 * built from those two strings, so the expected matches depend on which strings a child holds.
 * Tests that start children kill them in a finally block.
 */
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
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessStrings;
using PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis;
using Xunit;

namespace Security.Tests
{
    public class YaraMemoryAnalysisTests
    {
        // A sleeping child holds both strings in its environment, and s_digits also as UTF-16: each
        // digit is an argument of its own, and the arguments lie one after another, each ended by a NUL.
        static readonly string s_marker = "yara-marker-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Each of the 16 Guid bytes becomes one digit, its value mod 10; byte 42, for example,
        /// gives 2, so the string is 16 digits long.
        /// </summary>
        static readonly string s_digits = string.Concat(Guid.NewGuid().ToByteArray().Select(b => (char)('0' + b % 10)));
        /// <summary>
        /// Both needs the marker and the digits, NotB the marker without the digits, Hex the
        /// marker's bytes with its fifth byte a ?? wildcard, and Wide the digits as UTF-16; a child
        /// holding both strings should match every rule but NotB.
        /// </summary>
        static readonly string s_rules = "rule Both { meta: description = \"a and b\" score = 5 strings: $a = \"" + s_marker + "\" $b = \"" + s_digits + "\" condition: $a and $b }\n"
            + "rule NotB { strings: $a = \"" + s_marker + "\" $b = \"" + s_digits + "\" condition: $a and not $b }\n"
            + "rule Hex { meta: kind = \"hex\" strings: $h = { " + string.Join(" ", s_marker.Select((c, i) => i == 4 ? "??" : ((int)c).ToString("X2"))) + " } condition: $h }\n"
            + "rule Wide { meta: kind = \"wide\" strings: $w = \"" + s_digits + "\" wide condition: $w }";

        /// <summary>A sleeping child process, holding the strings when asked to, and loading preload when given.</summary>
        static Process StartSleep(bool holdsStrings, string program = "sleep", string preload = null)
        {
            // 120 keeps sleep alive for two minutes, and with strings each digit follows as a
            // separate argument.
            var info = new ProcessStartInfo(program, holdsStrings ? "120 " + string.Join(" ", s_digits.ToCharArray()) : "120") { UseShellExecute = false };
            if (holdsStrings)
            {
                info.EnvironmentVariables["YARA_TEST_MARKER"] = s_marker;
                info.EnvironmentVariables["YARA_TEST_DIGITS"] = s_digits;
            }
            if (preload != null)
            {
                // The dynamic loader maps the preloaded library into the child, which adds it to
                // the child's loaded modules.
                info.EnvironmentVariables["LD_PRELOAD"] = preload;
            }
            // StartProgram returns after exec and libc mapping, so a scan sees the child's own
            // command line and maps rather than the parent's.
            return TestEnvironment.StartProgram(info);
        }

        static string Match(int command, int pid)
        {
            // Asks for metadata and matched strings, both of which the assertions expect in the
            // Matches list.
            return JsonConvert.SerializeObject(new { Command = command, MatchRequestOptions = new { PID = pid, TimeoutSeconds = 60, IsShowMetaData = true, IsShowStrings = true } });
        }

        [Fact]
        public void YaraMatchesTheRulesWhoseConditionsTheProcessMeets()
        {
            using (var env = new TestEnvironment())
            using (Process marked = StartSleep(true))
            using (Process plain = StartSleep(false))
            {
                try
                {
                    string start = JsonConvert.SerializeObject(new { Command = 0, YaraConfig = new { BehaviorRules = s_rules, DBRules = s_rules, DeceptionRules = s_rules, DeceptionElement = "x" } });
                    // An empty BehaviorRules and a DBRules with an incomplete condition give two
                    // start requests that must fail before the valid one.
                    string empty = JsonConvert.SerializeObject(new { Command = 0, YaraConfig = new { BehaviorRules = "", DBRules = s_rules, DeceptionRules = s_rules, DeceptionElement = "x" } });
                    string syntaxError = JsonConvert.SerializeObject(new { Command = 0, YaraConfig = new { BehaviorRules = s_rules, DBRules = "rule Broken { condition: $a and }", DeceptionRules = s_rules, DeceptionElement = "x" } });
                    // Job order matters: the two bad starts, the good start, a match on each
                    // child, and Command 1 last; the match jobs rely on the rules loaded by the
                    // third job.
                    JArray jobs = (JArray)env.Run(TestEnvironment.Request("Yara", empty, "Yara", syntaxError, "Yara", start, "Yara", Match(2, marked.Id),
                        "Yara", Match(2, plain.Id), "Yara", "{\"Command\":1}"))["Batch"][0]["Job"];

                    Assert.False((bool)jobs[0]["Data"]["Success"]);
                    Assert.False((bool)jobs[1]["Data"]["Success"]);
                    Assert.True((bool)jobs[2]["Data"]["Success"]);
                    string[] matches = jobs[3]["Data"]["Matches"].Select(m => (string)m).ToArray();
                    // Rule entries read Name [key="value",...], with numbers quoted too, and NotB
                    // must be absent.
                    Assert.Equal(new[] { "Both [description=\"a and b\",score=\"5\"]", "Hex [kind=\"hex\"]", "Wide [kind=\"wide\"]" }, matches.Where(m => m.Contains(" [")));
                    // Entries without " [" are matched strings; duplicates are removed, and
                    // ordinal order puts the digits before the marker because 0 to 9 sort before
                    // y.
                    Assert.Equal(new[] { s_digits, s_marker }, matches.Where(m => !m.Contains(" [")).Distinct().OrderBy(m => m, StringComparer.Ordinal));
                    // The plain child holds neither string, so no rule matches.
                    Assert.Empty(jobs[4]["Data"]["Matches"]);
                    Assert.True((bool)jobs[5]["Data"]["Success"]);
                }
                finally
                {
                    marked.Kill();
                    plain.Kill();
                }
            }
        }

        [Fact]
        public void MemoryAnalysisReturnsTheRankedProcessesWithTheirYaraResultsOnce()
        {
            using (var env = new TestEnvironment())
            {
                // A low-risk name ranks Level3, scanned by its own pass and not by the unranked one;
                // a process that loaded a module named python3.dll ranks Level1.
                string winlogon = Path.Combine(env.Folder, "winlogon.exe");
                // A copy of sleep named winlogon.exe runs under that name, which gives it the
                // low-risk rank.
                File.Copy("/bin/sleep", winlogon);
                string python = Path.Combine(env.Folder, "python3.dll");
                // The library copied as python3.dll is preloaded into the second child, so its
                // module list contains that name.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libwtsapi32.so"), python);
                using (Process marked = StartSleep(true, winlogon))
                using (Process pythonUser = StartSleep(false, "sleep", python))
                {
                    try
                    {
                        string config = YaraConfigHelper.GetYaraConfigurationBase64(new MemoryAnalysisYaraConfig { BehaviorRules = s_rules, DBRules = s_rules });
                        JToken processes = env.Run(TestEnvironment.Request("MemoryAnalysis", JsonConvert.SerializeObject(new { YaraConfigBase64 = config })))["Batch"][0]["Job"][0]["Data"]["ProcessesInfo"];

                        // Single checks that the PID appears exactly once in ProcessesInfo.
                        JToken process = processes.Single(p => (string)p["PID"] == marked.Id.ToString());
                        Assert.Equal((int)AnalysisRankLevel.Level3, (int)process["RankLevel"]);
                        // The owner must come back as a SID starting with S-1-22-1-.
                        Assert.StartsWith("S-1-22-1-", (string)process["Owner"]);
                        // NotB must be absent, and the results must follow rule order.
                        Assert.Equal(new[] { "Both", "Hex", "Wide" }, process["YaraResult"]["AnalysisResults"].Select(r => (string)r["Name"]));
                        Assert.Equal("a and b", (string)process["YaraResult"]["AnalysisResults"][0]["Description"]);
                        Assert.Contains(s_marker, process["YaraResult"]["Behaviour"].Select(b => (string)b));
                        // ShellContent is the child's argument list: the program path, 120, then
                        // each digit.
                        Assert.Equal(new[] { winlogon, "120" }.Concat(s_digits.Select(c => c.ToString())), process["YaraResult"]["ShellContent"].Select(b => (string)b));
                        Assert.Equal((int)AnalysisRankLevel.Level1, (int)processes.Single(p => (string)p["PID"] == pythonUser.Id.ToString())["RankLevel"]);
                    }
                    finally
                    {
                        marked.Kill();
                        pythonUser.Kill();
                    }
                }
            }
        }

        [Fact]
        public void RankingDecidesWhichPassScansEachProcess()
        {
            // Only the names, PPID_Name, LoadedModules and the sixth argument (1000 or 50000000)
            // vary; the second argument is the PID and the dictionary key.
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
                new MemoryAnalysisProcessEntity("spoolsv.exe", "20", "1", "", "", "1000"),
            }.ToDictionary(p => p.PID);
            // The forced name must be ranked whatever its name would give, and skipped.exe must be
            // dropped.
            var config = new MemoryAnalysisYaraConfig { ProcessNamesToForceScan = new[] { "forced" }, ProcessNamesToNotScan = new[] { "skipped.exe" } };

            var ranked = MemoryAnalysisHelper.ProcessRankingAlgorithm(processes, config);

            // cmd.exe, the forced name, and the process that loaded
            // System.Management.Automation.dll land in Level1.
            Assert.Equal(new[] { "10", "11", "19" }, ranked[AnalysisRankLevel.Level1]);
            // Of the two big.exe processes only 15 reaches Level2, while 16, with parent init,
            // goes to NoLevel.
            Assert.Equal(new[] { "15" }, ranked[AnalysisRankLevel.Level2]);
            Assert.Equal(new[] { "17" }, ranked[AnalysisRankLevel.Level3]);
            // small.exe, with 1000 as its sixth argument, ranks Level4.
            Assert.Equal(new[] { "14" }, ranked[AnalysisRankLevel.Level4]);
            Assert.Equal(new[] { "13" }, ranked[AnalysisRankLevel.Conhost]);
            // svchost.exe and spoolsv.exe also land in NoLevel.
            Assert.Equal(new[] { "16", "18", "20" }, ranked[AnalysisRankLevel.NoLevel]);
            // Without a config, skipped.exe is no longer dropped and ranks Level4.
            Assert.Contains("12", MemoryAnalysisHelper.ProcessRankingAlgorithm(processes, null)[AnalysisRankLevel.Level4]);
        }

        [Fact]
        public void ConhostFilterKeepsEachPromptWithItsLongNeighbouringLinesOnce()
        {
            // Each line is longN followed by the forty names f0.txt to f39.txt, each with a space
            // after it, 316 characters in all.
            string[] lines = Enumerable.Range(1, 3).Select(n => "long" + n + " " + string.Concat(Enumerable.Range(0, 40).Select(i => "f" + i + ".txt "))).ToArray();
            string[] content = { @"C:\Users\me>dir", lines[0], lines[1], lines[2], @"C:\Users\me>cd x", @"C:\Users\me\x>" };

            List<string> filtered = new FilterShellContentConhost().GetContentFiltered(content);

            // The dir prompt keeps all three long lines after it, the cd x prompt keeps lines[2]
            // before it, and the last prompt stands alone; lines[2] thus appears in two chunks
            // while each prompt appears once.
            Assert.Equal(new[] { "\n" + content[0] + "\n" + string.Join("\n", lines), lines[2] + "\n" + content[4] + "\n", "\n" + content[5] + "\n" }, filtered);
        }

        [Fact]
        public void TranslateSIDManagerNamesTheAccountOfAKnownSID()
        {
            using (var env = new TestEnvironment())
            {
                JArray jobs = (JArray)env.Run(TestEnvironment.Request("TranslateSIDManager", "{\"SecurityIdentifier\":\"S-1-5-18\"}",
                    "TranslateSIDManager", "{\"SecurityIdentifier\":\"S-1-5-21-1-2-3-4444\"}"))["Batch"][0]["Job"];

                // S-1-5-18 resolves to NT AUTHORITY\SYSTEM, while an unknown domain SID gives a
                // null SamAccount rather than failing the job.
                Assert.Equal(@"NT AUTHORITY\SYSTEM", (string)jobs[0]["Data"]["SamAccount"]);
                Assert.Null((string)jobs[1]["Data"]["SamAccount"]);
            }
        }
    }
}
