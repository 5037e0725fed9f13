/*
 * Exercises the named-pipe link between ClientMessageManager and ServerFragmentManager. Each test
 * opens a fresh pipe, connects a client, and checks that bytes serialized on one end come back to
 * the client as typed MessageBase objects, in the order they were sent. The cases include a
 * message spread over several fragments and one that the server sends first. Connected owns the
 * setup and disposal, and Echo builds on it with a server that returns each payload unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CALSAVO.RemoteAgent.Common.Comm;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;
using Xunit;

namespace Security.Tests
{
    public class PipeMessagingTests
    {
        private const int Timeout = 10000;

        /// <summary>
        /// Connects a ClientMessageManager to a new server and hands test both ends and the client's
        /// decoded replies.
        /// </summary>
        private static void Connected(Action<ServerFragmentManager, ClientMessageManager, BlockingCollection<MessageBase>> test)
        {
            // A new GUID on each call gives every test a pipe that no other run shares.
            string pipeName = "security-test-" + Guid.NewGuid().ToString("N");
            // The server is built on another task so that the client's Connect can go ahead
            // meanwhile. The server is awaited only after Connect has returned true, and one that
            // is not ready within Timeout fails the test.
            Task<ServerFragmentManager> serverStart = Task.Run(() => new ServerFragmentManager(pipeName));
            var replies = new BlockingCollection<MessageBase>();
            using (var client = new ClientMessageManager(new ClientPipeParams(".", pipeName)))
            {
                // The handler is attached before Connect, so replies that arrive as soon as the
                // link is up still reach the queue.
                client.MessageReceived += (s, e) => replies.Add(e.Message);
                Assert.True(client.Connect());
                Assert.True(serverStart.Wait(Timeout));
                using (ServerFragmentManager server = serverStart.Result)
                {
                    test(server, client, replies);
                }
            }
        }

        /// <summary>
        /// Sends the messages to a server that sends back what it receives; returns the decoded replies.
        /// </summary>
        private static MessageBase[] Echo(params MessageBase[] messages)
        {
            MessageBase[] echoed = null;
            Connected((server, client, replies) =>
            {
                // The server returns the raw bytes it received, so the client decodes exactly what
                // it encoded.
                server.DataReceived += (s, e) => server.Send(e.Data);
                foreach (MessageBase message in messages)
                {
                    client.SendData(message);
                }
                // One reply is taken for each message sent, in order. A reply still missing after
                // Timeout becomes null, which fails the caller's type check instead of blocking.
                echoed = messages.Select(m => replies.TryTake(out MessageBase reply, Timeout) ? reply : null).ToArray();
            });
            return echoed;
        }

        [Fact]
        public void TwoMessagesOfDifferentTypesComeBackDecoded()
        {
            MessageBase[] replies = Echo(
                new ProcessManagerRequest { RequestID = 7, Command = ProcessManagerCommandsEnum.Unknown },
                new FileInfoRequest { RequestID = 8, Command = FileInfoCommandsEnum.Unknown, LocalFilesPaths = new[] { @"C:\a.txt", @"C:\b.txt" } });

            var process = Assert.IsType<ProcessManagerRequest>(replies[0]);
            Assert.Equal(7, process.RequestID);
            Assert.Equal(ProcessManagerCommandsEnum.Unknown, process.Command);
            var fileInfo = Assert.IsType<FileInfoRequest>(replies[1]);
            Assert.Equal(8, fileInfo.RequestID);
            Assert.Equal(FileInfoCommandsEnum.Unknown, fileInfo.Command);
            Assert.Equal(new[] { @"C:\a.txt", @"C:\b.txt" }, fileInfo.LocalFilesPaths);
        }

        [Fact]
        public void MessageLargerThanOneFragmentArrivesWhole()
        {
            // Three paths of 100,000 characters each (all 'a', all 'b' and all 'c') make a message
            // larger than one fragment.
            string[] paths = Enumerable.Range(0, 3).Select(i => new string((char)('a' + i), 100000)).ToArray();

            var reply = Assert.IsType<FileInfoRequest>(Echo(new FileInfoRequest { LocalFilesPaths = paths }).Single());

            Assert.Equal(paths, reply.LocalFilesPaths);
        }

        [Fact]
        public void ServerThatSendsFirstReachesTheClient()
        {
            // Five rounds, each on a new pipe, check that the reply carries that round's
            // RequestID.
            for (long round = 0; round < 5; round++)
            {
                Connected((server, client, replies) =>
                {
                    server.Send(new MessageFactory(null).SerializeMessage(new ProcessManagerRequest { RequestID = round }));

                    Assert.True(replies.TryTake(out MessageBase reply, Timeout));
                    Assert.Equal(round, reply.RequestID);
                });
            }
        }

        [Fact]
        public void ConnectWithoutServerReturnsFalse()
        {
            // The pipe name is fresh, so no server listens on it.
            using (var client = new ClientMessageManager(new ClientPipeParams(".", "security-test-" + Guid.NewGuid().ToString("N"))))
            {
                Assert.False(client.Connect());
            }
        }
    }
}
