/*
 * Sends whole requests through a TestEnvironment host and reads its JSON reply, and checks the
 * byte layout of one outgoing frame. The jobs of a batch come back in request order, so tests pick
 * them by index. A failing job gets an ErrorMessage and, in the sample test, also sets the batch's
 * HasError while the other jobs keep their data.
 */
using System.Linq;
using CALSAVO.RemoteAgent.Common.Serialization;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Communication;
using Xunit;

namespace Security.Tests
{
    public class ForensicsManagerTests
    {
        [Fact]
        public void HostRunsSampleRequestThroughTheModule()
        {
            using (var env = new TestEnvironment())
            {
                // The sample request is read from the test's output folder. Its first two jobs
                // list processes, and its third names a task, NoSuchTask.
                JObject reply = env.Run(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sample-request.json")));

                Assert.Equal("sample-1", (string)reply["ForensicsRequestId"]);
                JToken batch = reply["Batch"].Single();
                Assert.True((bool)batch["HasError"]);
                JArray jobs = (JArray)batch["Job"];
                Assert.Contains(jobs[0]["Data"]["Processes"], p => (string)p["Id"] == System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                Assert.NotEmpty(jobs[1]["Data"]["Processes"]);
                Assert.Null(jobs[0]["ErrorMessage"]);
                Assert.Contains("NoSuchTask", (string)jobs[2]["ErrorMessage"]);
            }
        }

        [Fact]
        public void RequestThatIsNotJsonGetsTheErrorResponse()
        {
            using (var env = new TestEnvironment())
            {
                JObject reply = env.Run("not json");

                Assert.False(string.IsNullOrEmpty((string)reply["Error"]));
                // The error reply carries the raw request text back in Data.
                Assert.Equal("not json", (string)reply["Data"]);
            }
        }

        [Fact]
        public void ThrowingTaskAndOversizedDataFailOnlyTheirJob()
        {
            using (var env = new TestEnvironment())
            {
                // Request builds a one-batch request from pairs of type name and data. The Replace
                // puts a Params object with MaxTotalSize 10 in front of Batch, so the second job's
                // data cannot fit. The first job fails on Command 5, which is not a defined
                // command.
                string request = TestEnvironment.Request("ProcessManager", "{\"Command\":5}", "ProcessManager", "{}")
                    .Replace("\"Batch\":[", "\"Params\":{\"MaxTotalSize\":10},\"Batch\":[");
                JArray jobs = (JArray)env.Run(request)["Batch"][0]["Job"];

                Assert.Contains("not define", (string)jobs[0]["ErrorMessage"]);
                Assert.Contains("MaxTotalSize", (string)jobs[1]["ErrorMessage"]);
                Assert.Null(jobs[1]["Data"]);
            }
        }

        [Fact]
        public void FrameIsHeaderLengthMetadataThenJson()
        {
            byte[] frame = new OutgoingMessage("r", "{\"a\":1}").GetCompressedData();

            Assert.Equal(new byte[] { 0, 0, 0xAA, 0xBB }, frame.Take(4).ToArray());
            // Bytes 4 to 7 hold the metadata length, big-endian; for example, 0, 0, 1, 2 gives
            // 258.
            int metadataLength = frame[4] << 24 | frame[5] << 16 | frame[6] << 8 | frame[7];
            JObject metadata = JObject.Parse(ByteCompress.Unzip(frame.Skip(8).Take(metadataLength).ToArray()));
            // The compressed JSON is everything that follows the eight header bytes and the
            // metadata.
            Assert.Equal(frame.Length - 8 - metadataLength, (int)metadata["CompressedJsonDataLength"]);
            Assert.Equal("{\"a\":1}", ByteCompress.Unzip(frame.Skip(8 + metadataLength).ToArray()));
        }
    }
}
