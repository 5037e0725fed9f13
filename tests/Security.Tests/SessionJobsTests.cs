/*
 * Runs the session-listing and screenshot jobs through the collector host and checks the JSON each
 * one returns. The session test writes a sessions file under a data folder named in the settings.
 * One screenshot test calls the host in this process and needs a display. The other starts the
 * host as a separate mono process without DISPLAY, so its screenshot job fails while the batch's
 * next job still runs.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class SessionJobsTests
    {
        [Fact]
        public void SessionManagerListsTheSessionsOfItsData()
        {
            using (var env = new TestEnvironment("WtsSessionsDataPath=wts"))
            {
                Directory.CreateDirectory(Path.Combine(env.Folder, "wts"));
                // Each line gives an id, a window station name, a state and, only when present, a
                // user name.
                File.WriteAllText(Path.Combine(env.Folder, "wts", "sessions.txt"), "0 Services Disconnected\n2 RDP-Tcp#1 Active bob\n");

                JArray sessions = (JArray)env.Run(TestEnvironment.Request("SessionManager", "{}"))["Batch"][0]["Job"][0]["Data"]["SessionsData"];

                // The reply adds a WTS prefix to each state, so Disconnected becomes
                // WTSDisconnected. The first session has no user, so the format's fourth slot is
                // empty and leaves a space before the "|".
                Assert.Equal("0 Services WTSDisconnected |2 RDP-Tcp#1 WTSActive bob",
                    string.Join("|", sessions.Select(s => string.Format("{0} {1} {2} {3}", s["SessionId"], s["WinStationName"], s["State"], s["UserName"]))));
            }
        }

        /// <summary>Needs an X display in DISPLAY (.ci/run starts Xvfb :99).</summary>
        [Fact]
        public void ScreenShotManagerReturnsAPngOfTheScreen()
        {
            using (var env = new TestEnvironment())
            {
                JToken session = env.Run(TestEnvironment.Request("ScreenShotManager", "{}"))["Batch"][0]["Job"][0]["Data"]["SessionsData"].Single();

                Assert.Equal("Png", (string)session["ImageFormat"]);
                // The Image token holds the picture as base64 text, which Newtonsoft converts back
                // into bytes for the cast to byte[].
                using (var image = new Bitmap(new MemoryStream((byte[])session["Image"])))
                {
                    Assert.Equal(ImageFormat.Png, image.RawFormat);
                    // The picture must be exactly the size of the primary screen, so a cropped or
                    // scaled capture fails this check.
                    Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, image.Size);
                }
            }
        }

        /// <summary>The host's start command in a process of its own with no DISPLAY.</summary>
        [Fact]
        public void ScreenShotManagerWithoutDisplayFailsAndItsBatchGoesOn()
        {
            using (var env = new TestEnvironment())
            {
                string requestFile = Path.Combine(env.Folder, "request.json");
                // Two jobs go in one batch, so the test can see whether the second job still runs
                // after the first one fails.
                File.WriteAllText(requestFile, TestEnvironment.Request("ScreenShotManager", "{}", "ProcessManager", "{}"));
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\"", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CollectorHost.exe"), requestFile, env.SettingsFile))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                // The child process inherits this process's environment, so DISPLAY is removed
                // here to leave the screenshot job with no display.
                start.EnvironmentVariables.Remove("DISPLAY");
                string output;
                using (Process host = Process.Start(start))
                {
                    // Standard output is read to its end before waiting for exit, because a full
                    // pipe would block the child and WaitForExit would then never return.
                    output = host.StandardOutput.ReadToEnd();
                    host.WaitForExit();
                }

                // Mono's Screen prints its failure on stdout before the reply's line.
                JToken batch = JObject.Parse(output.Trim().Split('\n').Last())["Batch"][0];
                // The failure is reported at batch level through HasError, and the job's error
                // message names the Screen class that failed.
                Assert.True((bool)batch["HasError"]);
                Assert.Contains("System.Windows.Forms.Screen", (string)batch["Job"][0]["ErrorMessage"]);
                // The process job after the failed job still fills its Data, so one job's error
                // does not stop the rest of the batch.
                Assert.NotEmpty(batch["Job"][1]["Data"]["Processes"]);
            }
        }
    }
}
