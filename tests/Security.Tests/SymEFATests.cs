/*
 * Checks that SymEFAManaged, built over an EnvironmentManager that reads a per-test settings file,
 * returns SHA-256 digests of the given files when IsICDMModeEnabled is true. With the setting
 * false, it must report inactive and write no result. Each test creates its files in a
 * TestEnvironment folder, runs the hashing inside a using block, and checks the results only after
 * the instance is disposed.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CALSAVO.RemoteAgent.Common.InternalCommunication;
using CALSAVO.RemoteAgent.Common.Utils;
using CALSAVO.RemoteAgent.Common.Utils.SymEFA;
using CollectorDmNativeNamespace;
using SETDADEFANamespace;
using Xunit;

namespace Security.Tests
{
    public class SymEFATests
    {
        [Fact]
        public void GetFileHashesGivesEachFilesSha256()
        {
            using (var env = new TestEnvironment("IsICDMModeEnabled=true"))
            {
                string[] files = { Path.Combine(env.Folder, "a.txt"), Path.Combine(env.Folder, "b.bin") };
                File.WriteAllText(files[0], "hello");
                // Casting to byte wraps the values, so the 1000 bytes run 0 to 255 and repeat,
                // giving binary content beside the text file.
                File.WriteAllBytes(files[1], Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());
                var results = new HashBytes[2];
                using (var symEFA = new SymEFAManaged(Manager(env)))
                {
                    Assert.True(symEFA.IsActive);
                    symEFA.GetFileHashes(2, files, results);
                }
                using (var sha = SHA256.Create())
                {
                    // The expected digests are computed independently with SHA256 after symEFA is
                    // disposed, so the results array must still hold what GetFileHashes wrote into
                    // it.
                    Assert.Equal(sha.ComputeHash(File.ReadAllBytes(files[0])), results[0].Bytes);
                    Assert.Equal(sha.ComputeHash(File.ReadAllBytes(files[1])), results[1].Bytes);
                }
            }
        }

        [Fact]
        public void DisabledIcdmModeLeavesItInactiveAndFillsNothing()
        {
            using (var env = new TestEnvironment("IsICDMModeEnabled=false"))
            {
                string file = Path.Combine(env.Folder, "a.txt");
                File.WriteAllText(file, "hello");
                var results = new HashBytes[1];
                using (var symEFA = new SymEFAManaged(Manager(env)))
                {
                    Assert.False(symEFA.IsActive);
                    symEFA.GetFileHashes(1, new[] { file }, results);
                }
                // A null Bytes shows the inactive instance left the slot as it was created.
                Assert.Null(results[0].Bytes);
            }
        }

        private static EnvironmentManager Manager(TestEnvironment env)
        {
            // The logger drops all trace output, so only the settings file path differs between
            // tests.
            return new EnvironmentManager(new InternalCommunicationObjectsProvider { InternalLogger = new Trace() }, env.SettingsFile);
        }

        private class Trace : ILogging
        {
            public void TraceOut(string message, int level) { }
        }
    }
}
