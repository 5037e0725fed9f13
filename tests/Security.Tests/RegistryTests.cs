/*
 * Writes real registry keys under HKLM and HKU, runs the agent's registry jobs over them through
 * TestEnvironment, and checks the JSON results. Each test's try/finally removes what it wrote,
 * even when an assertion fails. RunJobs turns alternating type names and data objects into one
 * batch and returns its jobs in order. All tests of the class share s_name, so results from other
 * keys and user hives on the machine are filtered out by that name.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Registry jobs on keys that each test writes under a name of its own and deletes afterwards.
    /// </summary>
    public class RegistryTests
    {
        /// <summary>
        /// Hives are sent as the integer value of the RegistryHive enum.
        /// </summary>
        private static readonly int s_hklm = (int)RegistryHive.LocalMachine;
        /// <summary>
        /// "SecurityTest" is 12 characters, so s_name is 20 long. Substring(12) gives the GUID's 8
        /// hex digits and Substring(12, 4) their first four; the USB test uses them for serials and
        /// a PID.
        /// </summary>
        private static readonly string s_name = "SecurityTest" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static JArray RunJobs(TestEnvironment env, params object[] typeNamesAndData)
        {
            // A string passes through as a type name and anything else is serialized to JSON, so
            // the arguments alternate: name, data, name, data.
            string[] args = typeNamesAndData.Select(o => o as string ?? JsonConvert.SerializeObject(o)).ToArray();
            return (JArray)env.Run(TestEnvironment.Request(args))["Batch"][0]["Job"];
        }

        private static void Delete(RegistryKey hive, string path)
        {
            // Passing false makes deleting an absent key a no-op instead of an exception. An
            // exception thrown here in a finally block would otherwise replace the test's own
            // failure.
            hive.DeleteSubKeyTree(path, false);
        }

        [Fact]
        public void RegistryBatchAnswersValuesNamesAndAbsentKey()
        {
            string path = @"SOFTWARE\" + s_name;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("S", "text");
                key.SetValue("M", new[] { "x", "y" });
                key.SetValue("D", 5, RegistryValueKind.DWord);
                key.CreateSubKey("Sub1").Close();
            }
            try
            {
                using (var env = new TestEnvironment())
                {
                    // In the responses below, Command 1 reads the named value, 0 lists value
                    // names, 2 lists subkey names and 3 reports whether the key exists.
                    JArray jobs = RunJobs(env,
                        "Registry", new { RegistryRequests = new object[] {
                            new { Command = 1, Hive = s_hklm, Path = path, ValueProperty = "S" },
                            new { Command = 1, Hive = s_hklm, Path = path, ValueProperty = "M" },
                            new { Command = 1, Hive = s_hklm, Path = path, ValueProperty = "D" },
                            new { Command = 1, Hive = s_hklm, Path = path, ValueProperty = "None" } } },
                        "Registry", new { RegistryRequests = new object[] {
                            new { Command = 0, Hive = s_hklm, Path = path },
                            new { Command = 2, Hive = s_hklm, Path = path },
                            new { Command = 3, Hive = s_hklm, Path = path + @"\Absent" } } });

                    JToken[] values = jobs[0]["Data"]["RegistryResponses"].ToArray();
                    Assert.Equal("text", (string)values[0]["Value"]);
                    Assert.Equal(new[] { "x", "y" }, values[1]["Value"].ToObject<string[]>());
                    Assert.Equal(5, (int)values[2]["Value"]);
                    // A value that is absent from a key that exists gives IsKeyExists true with a
                    // null Value.
                    Assert.True((bool)values[3]["IsKeyExists"]);
                    Assert.Equal(JTokenType.Null, values[3]["Value"].Type);
                    JToken[] names = jobs[1]["Data"]["RegistryResponses"].ToArray();
                    Assert.Equal(new[] { "D", "M", "S" }, names[0]["ValueNames"].ToObject<string[]>().OrderBy(n => n));
                    // Names are lowercased before comparing, so the case the job reports for Sub1
                    // does not matter.
                    Assert.Equal(new[] { "sub1" }, names[1]["SubKeyNames"].ToObject<string[]>().Select(n => n.ToLowerInvariant()));
                    Assert.False((bool)names[2]["IsKeyExists"]);
                }
            }
            finally
            {
                Delete(Registry.LocalMachine, path);
            }
        }

        [Fact]
        public void RegistryKeyCollectionExpandsStarSegmentAndKeepsTheRestOfThePath()
        {
            string path = @"SOFTWARE\" + s_name;
            foreach (string sub in new[] { @"bar1\baz", @"bar2\baz", @"other\baz" })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path + @"\" + sub))
                {
                    key.SetValue("V", sub);
                }
            }
            try
            {
                using (var env = new TestEnvironment())
                {
                    // Only the star segment is expanded: bar* takes bar1 and bar2 but not other.
                    // The rest of the path, \baz, is then appended to each, so the job reads V
                    // from bar1\baz and bar2\baz.
                    JArray jobs = RunJobs(env, "RegistryKeyCollection", new { TimeOutSeconds = 30, Hive = s_hklm, RegistryKeyPaths = new[] { path + @"\bar*\baz" } });

                    var values = jobs[0]["Data"]["RegistryKeyResults"].Select(r => (string)r["Value"]).OrderBy(v => v);
                    Assert.Equal(new[] { @"bar1\baz", @"bar2\baz" }, values);
                }
            }
            finally
            {
                Delete(Registry.LocalMachine, path);
            }
        }

        [Fact]
        public void RegistryKeyCollectionOfAnAbsentKeyIsEmpty()
        {
            using (var env = new TestEnvironment())
            {
                // The star sits under a key that does not exist, and the job must still succeed,
                // with no results.
                JArray jobs = RunJobs(env, "RegistryKeyCollection", new { TimeOutSeconds = 30, Hive = s_hklm, RegistryKeyPaths = new[] { @"SOFTWARE\" + s_name + @"\none\*" } });

                Assert.Null(jobs[0]["ErrorMessage"]);
                Assert.Empty(jobs[0]["Data"]["RegistryKeyResults"]);
            }
        }

        [Fact]
        public void RunKeyHistoryReturnsRunMruOfUserHives()
        {
            using (RegistryKey key = Registry.Users.CreateSubKey(s_name + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU"))
            {
                // RunMRU values end in \1, which the expected results drop. MRUList itself is not
                // expected among them.
                key.SetValue("a", @"cmd\1");
                key.SetValue("b", @"notepad C:\x.txt\1");
                key.SetValue("MRUList", "ba");
            }
            try
            {
                using (var env = new TestEnvironment())
                {
                    JArray jobs = RunJobs(env, "RunKeyHistory", new { TimeOutSeconds = 30 });

                    // Other user hives may hold RunMRU entries too, so only keys under the test's
                    // own hive are compared.
                    var mine = jobs[0]["Data"]["RegistryKeyResults"].Where(r => ((string)r["Key"]).StartsWith(s_name, StringComparison.OrdinalIgnoreCase));
                    Assert.Equal(new[] { "a=cmd", @"b=notepad C:\x.txt" }, mine.Select(r => r["Data"] + "=" + r["Value"]).OrderBy(v => v));
                }
            }
            finally
            {
                Delete(Registry.Users, s_name);
            }
        }

        [Fact]
        public void OfficeHistoryReturnsFileMruOfEveryVersionAndApplication()
        {
            using (RegistryKey key = Registry.Users.CreateSubKey(s_name + @"\Software\Microsoft\Office\16.0\Word\File MRU"))
            {
                key.SetValue("Item 1", @"[F00000000][T01D5]*C:\doc.docx");
            }
            try
            {
                using (var env = new TestEnvironment())
                {
                    JArray jobs = RunJobs(env, "OfficeHistory", new { TimeOutSeconds = 30 });

                    // Single requires exactly one entry under the test's hive. Its value must come
                    // back verbatim, bracketed prefix included.
                    JToken item = jobs[0]["Data"]["RegistryKeyResults"].Single(r => ((string)r["Key"]).StartsWith(s_name, StringComparison.OrdinalIgnoreCase));
                    Assert.Equal("Item 1", (string)item["Data"]);
                    Assert.Equal(@"[F00000000][T01D5]*C:\doc.docx", (string)item["Value"]);
                }
            }
            finally
            {
                Delete(Registry.Users, s_name);
            }
        }

        [Fact]
        public void UsbDeviceCollectionReturnsUsbstorDeviceWithFirstConnection()
        {
            // The vendor in the USBSTOR model name is s_name, which is how the results are picked
            // out. The two serials are 4C53 and 4C54, each followed by the last 8 characters of
            // s_name. The USB key's PID is characters 12 to 15 of s_name.
            string device = "Disk&Ven_" + s_name + "&Prod_Stick&Rev_1.00", serial = "4C53" + s_name.Substring(12), serial2 = "4C54" + s_name.Substring(12), usb = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0781&PID_" + s_name.Substring(12, 4);
            foreach (string instance in new[] { serial, serial2 })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USBSTOR\" + device + @"\" + instance + "&0"))
                {
                    key.SetValue("FriendlyName", "Stick USB Device");
                }
            }
            // Only the first serial gets a USB\VID_0781 key, and the test expects that serial's
            // VID, 0781.
            Registry.LocalMachine.CreateSubKey(usb + @"\" + serial).Close();
            try
            {
                using (var env = new TestEnvironment("EndPointWindowsDirFullPath=Windows"))
                {
                    Directory.CreateDirectory(Path.Combine(env.Folder, "Windows", "INF"));
                    // The install line names the first instance, and the Section start line after
                    // it gives that instance's first connection, 2021/02/03 04:05:06.789. The test
                    // expects this time without the milliseconds, not the boot-session time.
                    File.WriteAllLines(Path.Combine(env.Folder, "Windows", "INF", "setupapi.dev.log"), new[]
                    {
                        "[Boot Session: 2020/01/01 10:00:00.000]",
                        ">>>  [Device Install (Hardware initiated) - USBSTOR\\" + device + "\\" + serial + "&0]",
                        ">>>  Section start 2021/02/03 04:05:06.789"
                    });

                    JArray jobs = RunJobs(env, "UsbDeviceCollection", new { TimeOutSeconds = 30 });

                    // One device per instance of the model, each with its own serial.
                    JToken[] mine = jobs[0]["Data"]["UsbDeviceResults"].Where(d => string.Equals((string)d["Vendor"], s_name, StringComparison.OrdinalIgnoreCase)).ToArray();
                    // Serials are compared without regard to case.
                    Assert.Equal(new[] { serial, serial2 }, mine.Select(d => (string)d["Serial"]).OrderBy(s => s, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
                    JToken found = mine.Single(d => string.Equals((string)d["Serial"], serial, StringComparison.OrdinalIgnoreCase));
                    Assert.Equal("2021/02/03 04:05:06", (string)found["FirstConnectionTime"]);
                    Assert.Equal("Stick USB Device", (string)found["DriveName"]);
                    Assert.Equal("0781", (string)found["VID"]);
                }
            }
            finally
            {
                Delete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\USBSTOR\" + device);
                Delete(Registry.LocalMachine, usb);
            }
        }
    }
}
