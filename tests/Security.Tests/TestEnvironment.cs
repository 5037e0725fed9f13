using System;
using System.IO;
using Xunit;

// The stand-ins read their data folders from one settings file, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A temporary folder with a settings file of the test's own, removed on Dispose.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        public TestEnvironment(params string[] settingsLines)
        {
            Folder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            SettingsFile = Path.Combine(Folder, "Security.settings");
            File.WriteAllLines(SettingsFile, settingsLines);
        }

        public string Folder { get; private set; }

        public string SettingsFile { get; private set; }

        /// <summary>Runs one request through the collector host and returns the reply's JSON.</summary>
        public Newtonsoft.Json.Linq.JObject Run(string requestJson)
        {
            return Newtonsoft.Json.Linq.JObject.Parse(CollectorHost.Program.Run(requestJson, SettingsFile));
        }

        /// <summary>
        /// Starts a child and returns once it runs its own program with its libraries mapped: until exec
        /// the child is a copy of mono, whose command line is this one's and whose maps already hold libc.
        /// </summary>
        public static System.Diagnostics.Process StartProgram(System.Diagnostics.ProcessStartInfo info)
        {
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(info);
            System.Threading.SpinWait.SpinUntil(() => File.ReadAllText("/proc/" + process.Id + "/cmdline") != File.ReadAllText("/proc/self/cmdline")
                && File.ReadAllText("/proc/" + process.Id + "/maps").Contains("libc.so.6"), 10000);
            return process;
        }

        /// <summary>A request of one batch whose jobs are given as (TypeName, Data JSON) pairs.</summary>
        public static string Request(params string[] typeNamesAndData)
        {
            var jobs = new System.Text.StringBuilder();
            for (int i = 0; i < typeNamesAndData.Length; i += 2)
            {
                jobs.AppendFormat("{0}{{\"TaskId\":\"{1}\",\"TypeName\":\"{2}\",\"Data\":{3}}}", i == 0 ? "" : ",", i / 2, typeNamesAndData[i], typeNamesAndData[i + 1]);
            }
            return "{\"command_uid\":\"test\",\"commands\":{\"Batch\":[{\"JobName\":\"b\",\"Job\":[" + jobs + "]}]}}";
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
