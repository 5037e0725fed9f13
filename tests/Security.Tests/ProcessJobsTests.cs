/*
 * Runs process and system-information jobs against a /bin/sh process that the test starts itself,
 * and against a dos-devices folder that it writes into the test environment's folder. WithShell
 * keeps the shell alive while the test runs, then kills and reaps it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class ProcessJobsTests
    {
        private const string Marker = "ProcessJobsTestsMarker";

        /// <summary>Runs test with a shell of our own that waits on its input, holding Marker in its command line.</summary>
        private static void WithShell(Action<Process> test)
        {
            // The shell blocks on read because its input is redirected and never written. The ':'
            // is a no-op whose argument puts Marker into the command line.
            var info = new ProcessStartInfo("/bin/sh", "-c \"read x; : " + Marker + "\"") { UseShellExecute = false, RedirectStandardInput = true };
            using (Process shell = TestEnvironment.StartProgram(info))
            {
                try { test(shell); }
                finally { shell.Kill(); shell.WaitForExit(); }
            }
        }

        [Fact]
        public void Strings2ReturnsAStringTheProcessHolds()
        {
            WithShell(shell =>
            {
                using (var env = new TestEnvironment())
                {
                    JToken job = env.Run(TestEnvironment.Request("Strings2", "{\"ProcessID\":" + shell.Id + "}"))["Batch"][0]["Job"][0];

                    // At least one string returned from the shell's memory must contain Marker.
                    Assert.Contains(job["Data"]["Strings"], s => ((string)s).Contains(Marker));
                }
            });
        }

        [Fact]
        public void ProcessInfoHandlerManagerFillsModulesAndOwnerAndRejectsUnknownCommand()
        {
            WithShell(shell =>
            {
                using (var env = new TestEnvironment())
                {
                    // The second job sends Command 5, which is not a defined command, and fails on
                    // its own.
                    JArray jobs = (JArray)env.Run(TestEnvironment.Request("ProcessInfoHandlerManager", "{\"PID\":\"" + shell.Id + "\",\"FullPackageNameGatherSupport\":true}",
                        "ProcessInfoHandlerManager", "{\"Command\":5}"))["Batch"][0]["Job"];

                    Assert.Contains("libc.so.6", jobs[0]["Data"]["LoadedModules"].Values<string>());
                    // The owner is expected as a SID of the form S-1-22-1 followed by a number.
                    Assert.Matches(@"^S-1-22-1-\d+$", (string)jobs[0]["Data"]["OwnerSID"]);
                    Assert.Null((string)jobs[0]["Data"]["PackageFullName"]);
                    Assert.Contains("not define", (string)jobs[1]["ErrorMessage"]);
                }
            });
        }

        [Fact]
        public void SystemInfoListsTheDataFolderDosDevices()
        {
            using (var env = new TestEnvironment("DosDevicesPath=dos"))
            {
                Directory.CreateDirectory(Path.Combine(env.Folder, "dos"));
                // Each file is named for a device and lists its targets one per line. Z: has two
                // lines, and only its first is expected back.
                File.WriteAllText(Path.Combine(env.Folder, "dos", "C:"), "\\Device\\HarddiskVolume3\n");
                File.WriteAllText(Path.Combine(env.Folder, "dos", "Z:"), "\\??\\UNC\\server\\share\n\\Device\\Old\n");

                JToken devices = env.Run(TestEnvironment.Request("SystemInfo", "{}"))["Batch"][0]["Job"][0]["Data"]["DosDevices"];

                Assert.Equal(new[] { "C:=\\Device\\HarddiskVolume3", "Z:=\\??\\UNC\\server\\share" },
                    devices.Select(d => d["DeviceName"] + "=" + d["TargetPath"]).OrderBy(s => s));
            }
        }
    }
}
