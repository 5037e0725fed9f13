using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class YaraMemoryAnalysisTests
    {
        static readonly string s_marker = "yara-marker-" + Guid.NewGuid().ToString("N");
        static readonly string s_rule = "rule MarkerRule { meta: description = \"test marker\" score = 5 strings: $a = \"" + s_marker + "\" condition: $a }";

        /// <summary>A sleeping child process, holding the marker in its environment when asked to.</summary>
        static Process StartSleep(bool holdsMarker)
        {
            var info = new ProcessStartInfo("sleep", "120") { UseShellExecute = false };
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
    }
}
