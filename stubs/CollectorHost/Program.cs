// Stand-in for the native collector that loads the forensics module on Windows: it plays the
// collector's part and no more. It hands one request file to the module through IntercomReceiver,
// takes the framed reply through IICDMCommunicationSend, decodes the frame and prints its JSON.
using System;
using System.IO;
using System.Linq;
using CALSAVO.RemoteAgent.Common.Comm;
using CALSAVO.RemoteAgent.Common.InternalCommunication;
using CALSAVO.RemoteAgent.Common.Serialization;
using CALSAVO.RemoteAgent.Common.Utils;
using CollectorDmNativeNamespace;
using PELRITOR.ICDM.Communication;
using PELRITOR.ICDM.Modules.Forensics;
using StandIns;

namespace CollectorHost
{
    public class Program
    {
        /// <summary>CollectorHost REQUEST_FILE [SETTINGS_FILE]</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CollectorHost REQUEST_FILE [SETTINGS_FILE]");
                return 2;
            }
            string settingsFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EnvironmentManager.SETTINGS_FILE_NAME);
            Console.WriteLine(Run(File.ReadAllText(args[0]), settingsFile));
            return 0;
        }

        /// <summary>Sends one request to the forensics module and returns the JSON of its reply.</summary>
        public static string Run(string requestJson, string settingsFile)
        {
            StandInSettings.SettingsFile = settingsFile;
            // The native stand-ins cannot read the settings file: they take their data folders from
            // environment variables of the settings' names.
            foreach (string key in new[] { "WtsSessionsDataPath", "DosDevicesPath" })
            {
                Environment.SetEnvironmentVariable(key, StandInSettings.GetPath(key));
            }
            var collector = new Collector();
            var receiver = new IntercomReceiver();
            var provider = new InternalCommunicationObjectsProvider
            {
                InternalCommunicationSender = collector,
                InternalLogger = collector,
                MessageReceiver = receiver,
                Mitigation = collector
            };
            var env = new EnvironmentManager(provider, settingsFile);
            // Windows gives every process %SystemRoot%, the Windows directory.
            Environment.SetEnvironmentVariable("SystemRoot", env.EndPointWindowsDirFullPath);
            using (var manager = new ICDMForensicsModuleTasksManager(new ICDMComm(collector, receiver), env, new UtilsManager(env)))
            {
                receiver.ReceiveMessage(Guid.NewGuid().ToString(), requestJson);
            }
            return DecodeFrame(collector.LastResponse);
        }

        /// <summary>
        /// Header (4 bytes, big endian), metadata length (4 bytes, big endian), zipped metadata,
        /// zipped JSON: the layout OutgoingMessage writes.
        /// </summary>
        public static string DecodeFrame(byte[] frame)
        {
            if (frame == null || frame.Length < 8 || ReadBigEndian(frame, 0) != 0xAABB)
            {
                throw new InvalidDataException("not a module reply frame");
            }
            int metadataLength = (int)ReadBigEndian(frame, 4);
            OutgoingMessageMetadata metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<OutgoingMessageMetadata>(
                ByteCompress.Unzip(frame.Skip(8).Take(metadataLength).ToArray()));
            byte[] json = frame.Skip(8 + metadataLength).ToArray();
            if (metadata.CompressedJsonDataLength != json.Length)
            {
                throw new InvalidDataException("the JSON block's length differs from the metadata's");
            }
            return ByteCompress.Unzip(json);
        }

        private static uint ReadBigEndian(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }

        /// <summary>The collector's side of the interop interfaces.</summary>
        private class Collector : IICDMCommunicationSend, ILogging, IMitigation
        {
            public byte[] LastResponse { get; private set; }

            public void IcdmCommandResponse(string requestId, byte[] data)
            {
                LastResponse = data;
            }

            public void TraceOut(string message, int level)
            {
                Console.Error.WriteLine("collector trace [{0}] {1}", level, message);
            }
        }
    }
}
