/*
 * Runs collector jobs through the host against a Windows directory laid out under the test folder,
 * which each settings file names as win through EndPointWindowsDirFullPath. Helpers write files
 * there, send a one-batch request and read the Data of each job. The tests cover file version
 * lookup, RecentFileCache.bcf parsing (also from an NTFS image while the file is held open), the
 * setupapi device log, scheduled task XML and PowerShell histories.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class WindowsDirectoryTests
    {
        /// <summary>
        /// Forty fixed paths, Vendor0\tool0.exe through Vendor39\tool39.exe, are shared by the file
        /// writer and the assertions.
        /// </summary>
        private static readonly string[] s_cachedPaths = Enumerable.Range(0, 40).Select(i => @"C:\Program Files\Vendor" + i + @"\tool" + i + ".exe").ToArray();

        private static string Write(TestEnvironment env, string relativePath, string text)
        {
            string path = Path.Combine(env.Folder, relativePath);
            // Creating the parent folders first lets callers pass nested relative paths such as
            // win/INF/setupapi.dev.log.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static JToken RunJob(TestEnvironment env, string typeName, string data = "{}")
        {
            // Sends a request of a single job and returns the Data of that job, so it fits only
            // tests with one job.
            return env.Run(TestEnvironment.Request(typeName, data))["Batch"][0]["Job"][0]["Data"];
        }

        /// <summary>RecentFileCache.bcf: a 20-byte header, then per path its character count, UTF-16LE text and terminator.</summary>
        private static string WriteRecentFileCache(TestEnvironment env)
        {
            var bytes = new MemoryStream();
            // The 20 header bytes are all zero; the assertions check only the paths that follow
            // them.
            bytes.Write(new byte[20], 0, 20);
            foreach (string path in s_cachedPaths)
            {
                // Encoding.Unicode is UTF-16LE, so each character takes two bytes: C:\Program
                // Files\Vendor0\tool0.exe has 34 characters and becomes 70 bytes with its NUL,
                // while the count written before it stays 34.
                byte[] text = Encoding.Unicode.GetBytes(path + "\0");
                // BitConverter writes the count in the machine's byte order, which is
                // little-endian on x86 and x64 hosts.
                bytes.Write(BitConverter.GetBytes(path.Length), 0, 4);
                bytes.Write(text, 0, text.Length);
            }
            // Write is used only to create the folders and an empty file, which the next line
            // overwrites with the built bytes.
            string file = Write(env, "win/AppCompat/Programs/RecentFileCache.bcf", "");
            File.WriteAllBytes(file, bytes.ToArray());
            return file;
        }

        private static void Exec(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A nonzero exit code fails the test here, before any job runs against a
                // half-built image.
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void WinDirFileHandlerGivesVersionOfDllAndNoFileForMissingOne()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win"))
            {
                // The Newtonsoft.Json assembly serves as a real file with a version resource, so
                // its FileVersion and ProductName can be compared.
                string dll = typeof(JToken).Assembly.Location;
                // Writing an empty file creates win/System32; the copy then overwrites that file
                // with the assembly.
                Write(env, "win/System32/placed.dll", "");
                File.Copy(dll, Path.Combine(env.Folder, "win/System32/placed.dll"), true);

                // Both jobs share one batch, and the missing file gives IsFileExists false in its
                // own job's Data rather than failing the request.
                JArray jobs = (JArray)env.Run(TestEnvironment.Request("WinDirFileHandler", "{\"RelativePath\":\"System32\\\\placed.dll\"}", "WinDirFileHandler", "{\"RelativePath\":\"System32\\\\missing.dll\"}"))["Batch"][0]["Job"];

                Assert.True((bool)jobs[0]["Data"]["IsFileExists"]);
                Assert.Equal(FileVersionInfo.GetVersionInfo(dll).FileVersion, (string)jobs[0]["Data"]["FileVersionInfo"]["FileVersion"]);
                Assert.Equal("Json.NET", (string)jobs[0]["Data"]["FileVersionInfo"]["ProductName"]);
                Assert.False((bool)jobs[1]["Data"]["IsFileExists"]);
            }
        }

        [Fact]
        public void RecentFileCacheGivesThePathsOfTheBcfFile()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win"))
            {
                WriteRecentFileCache(env);

                // The results must equal all forty paths in the order they were written.
                Assert.Equal(s_cachedPaths, RunJob(env, "RecentFileCache")["Results"].Select(p => (string)p));
            }
        }

        [Fact]
        public void RecentFileCacheHeldOpenIsReadThroughTheMftOfItsVolume()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win", "NtfsVolumeRoot=win/AppCompat/Programs", "NtfsVolumeImage=volume.img"))
            {
                string bcf = WriteRecentFileCache(env);
                string image = Path.Combine(env.Folder, "volume.img");
                using (var file = File.Create(image))
                {
                    // 4 << 20 is 4,194,304 bytes, a 4 MiB file for mkntfs to format.
                    file.SetLength(4 << 20);
                }
                // mkntfs formats the plain file with -F, quickly with -Q and quietly with -q;
                // ntfscp then copies the bcf to the root of that volume.
                Exec("mkntfs", "-F -Q -q \"" + image + "\"");
                Exec("ntfscp", "-q \"" + image + "\" \"" + bcf + "\" RecentFileCache.bcf");
                Directory.CreateDirectory(Path.Combine(env.Folder, "win/Temp"));

                // The file stays open with FileShare.None for the whole run, yet the same paths
                // must come back, from the copy in volume.img, whose root the settings tie to
                // win/AppCompat/Programs.
                using (new FileStream(bcf, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Equal(s_cachedPaths, RunJob(env, "RecentFileCache")["Results"].Select(p => (string)p));
                }
            }
        }

        [Fact]
        public void SetupFileGivesTheLinesOfTheSetupApiDeviceLog()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win"))
            {
                // Lines end in \n, and the trailing newline must not yield a third, empty entry in
                // AllFileLines.
                Write(env, "win/INF/setupapi.dev.log", ">>>  [Device Install - USB\\VID_0781&PID_5567\\4C53]\n>>>  Section start 2024/01/02 03:04:05.678\n");

                Assert.Equal(new[] { ">>>  [Device Install - USB\\VID_0781&PID_5567\\4C53]", ">>>  Section start 2024/01/02 03:04:05.678" },
                    RunJob(env, "SetupFile")["AllFileLines"].Select(l => (string)l));
            }
        }

        [Fact]
        public void WIN32TasksGivesTheActionsOfTwoTaskFiles()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win"))
            {
                // The placeholders are {0} for trigger elements, {1} for Enabled, {2} for Command
                // and {3} for an optional Arguments element.
                const string task = "<Task xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\"><Triggers>{0}</Triggers><Settings><Enabled>{1}</Enabled></Settings>"
                    + "<Actions><Exec><Command>{2}</Command>{3}</Exec></Actions></Task>";
                Write(env, "win/System32/Tasks/Updater", string.Format(task, "<LogonTrigger/>", "true", @"C:\tools\update.exe", "<Arguments>/quiet</Arguments>"));
                Write(env, "win/System32/Tasks/Vendor/Cleanup", string.Format(task, "<TimeTrigger/><BootTrigger/>", "false", "cmd.exe", ""));

                // Sorting by Name puts Cleanup before Updater, whatever order the job returns them
                // in.
                JToken[] tasks = RunJob(env, "WIN32Tasks")["ScheduleTasks"].OrderBy(t => (string)t["Name"]).ToArray();

                // A root task gets FolderPath \ and a nested one its folder; the command and its
                // arguments are joined by a space, and trigger names keep document order.
                Assert.Equal(new[] { "Cleanup", "\\Vendor", "False", "cmd.exe", "TimeTrigger,BootTrigger" }, Describe(tasks[0]));
                Assert.Equal(new[] { "Updater", "\\", "True", @"C:\tools\update.exe /quiet", "LogonTrigger" }, Describe(tasks[1]));
            }
        }

        private static string[] Describe(JToken task)
        {
            // Actions are joined with ; and triggers with , so each task compares as five strings.
            return new[] { (string)task["Name"], (string)task["FolderPath"], (string)task["Enabled"], string.Join(";", task["Actions"]), string.Join(",", task["Triggers"]) };
        }

        [Fact]
        public void PSShellGivesTheHistoriesOfTwoUsers()
        {
            using (var env = new TestEnvironment("EndPointWindowsDirFullPath=win"))
            {
                const string history = "AppData/Roaming/Microsoft/Windows/PowerShell/PSReadLine/ConsoleHost_history.txt";
                Write(env, "Users/alice/" + history, "Get-Process\nInvoke-WebRequest http://example.test -OutFile a.ps1\n");
                Write(env, "Users/bob/" + history, "whoami\n");
                // Public has no history file and must not appear in the results.
                Directory.CreateDirectory(Path.Combine(env.Folder, "Users/Public"));

                JToken[] results = RunJob(env, "PSShell")["Results"].OrderBy(r => (string)r["UserName"]).ToArray();

                Assert.Equal(new[] { "alice", "bob" }, results.Select(r => (string)r["UserName"]));
                Assert.Equal(new[] { "Get-Process", "Invoke-WebRequest http://example.test -OutFile a.ps1" }, results[0]["Commands"].Select(c => (string)c));
                Assert.Equal(new[] { "whoami" }, results[1]["Commands"].Select(c => (string)c));
                Assert.EndsWith("ConsoleHost_history.txt", (string)results[1]["HistoryFilePath"]);
            }
        }
    }
}
