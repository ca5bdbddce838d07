/*
 * Exercises the command path of a local game. A client request is validated and sent, and the
 * server executes it and builds the response straight away. The response reaches the client's
 * queue only on the next tick, and ProcessQueue executes it there. Each test gets a fresh Root and
 * local game from the constructor. The tests check executor info, queue counts, validation
 * results, response target rules, sync-only mode and statistics output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Xunit;

namespace LavaNet.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Each test instance builds its own Root; in these tests, _root.Tick() is what moves a
        /// sent response into the client's queue.
        /// </summary>
        private readonly Root _root = new Root();
        private readonly IGame _game;

        public CommandTests()
        {
            // The executors record into static lists shared by every test, so they are emptied
            // here before the game exists; otherwise entries from earlier tests would break the
            // exact-sequence asserts below.
            EchoCommand.Executor.Executed.Clear();
            StateCommand.Executor.Executed.Clear();
            _game = _root.CreateLocalGame();
        }

        private IClientCommandProcessor ClientCommands => _game.client.Commands;
        private IServerCommandProcessor ServerCommands => _game.server.Commands;

        [Fact]
        public void Request_IsBuiltOnTheServer_SentOnItsTick_AndExecutedByTheClientQueue()
        {
            var sent = new List<ICommandRequest>();
            ClientCommands.OnRequestSent += sent.Add;

            // SendRequest goes as far as the server before returning: the echo has already run
            // with isServer true, but the client queue stays empty until a tick.
            ClientCommands.SendRequest(new EchoCommand.Request { text = "hi" });

            Assert.Single(sent);
            Assert.Equal(new[] { ("hi", new ExecutorInfo { isServer = true }) }, EchoCommand.Executor.Executed);
            Assert.Equal(0, ClientCommands.QueueCount);

            // One tick delivers the response; peeking leaves it in place, so the count stays at 1.
            _root.Tick();
            Assert.Equal(1, ClientCommands.QueueCount);
            Assert.True(ClientCommands.TryPeekQueue(out var peeked));
            Assert.Equal("hi", ((EchoCommand.Response)peeked).text);
            Assert.Equal(1, ClientCommands.QueueCount);

            // Processing runs the response on the client, recorded as master client and not
            // server, and leaves the queue empty.
            ClientCommands.ProcessQueue();

            Assert.Equal(("hi", new ExecutorInfo { isServer = false, isMasterClient = true }), EchoCommand.Executor.Executed[1]);
            Assert.False(ClientCommands.TryPeekQueue(out _));
            // Each activity log holds one line per command, a prefix plus the full type name: the
            // server logged the request and the client logged the response.
            Assert.Equal(new[] { "Request: " + typeof(EchoCommand.Request).FullName }, ServerCommands.GetActivityLog());
            Assert.Equal(new[] { "Response: " + typeof(EchoCommand.Response).FullName }, ClientCommands.GetActivityLog());
        }

        [Fact]
        public void InvalidRequests_AreDropped_OnTheClientOrOnTheServer()
        {
            var sent = 0;
            var received = 0;
            var failed = new List<ICommandRequest>();
            ClientCommands.OnRequestSent += _ => sent++;
            ServerCommands.OnRequestReceived += (_, _) => received++;
            ServerCommands.OnRequestProcessFailedValidation += failed.Add;

            // An empty text fails client-side validation with code 3, so SendRequest neither sends
            // nor reaches the server, and both counters stay 0.
            var empty = new EchoCommand.Request { text = "" };
            Assert.Equal(new ValidationResult(false, 3), ClientCommands.ValidateRequest(empty));
            ClientCommands.SendRequest(empty);
            Assert.Equal((0, 0), (sent, received));

            // This text passes client validation but fails server validation. It is still sent and
            // received, then dropped on the server with the validation-failed event, so nothing
            // executes and no response is queued.
            var rejected = new EchoCommand.Request { text = "server-rejects" };
            Assert.True(ClientCommands.ValidateRequest(rejected).success);
            Assert.False(ClientCommands.ValidateRequestAsServer(rejected).success);
            ClientCommands.SendRequest(rejected);
            _root.Tick();

            Assert.Equal((1, 1), (sent, received));
            Assert.IsType<EchoCommand.Request>(Assert.Single(failed));
            Assert.Empty(EchoCommand.Executor.Executed);
            Assert.Equal(0, ClientCommands.QueueCount);
        }

        [Fact]
        public void ServerRequests_ReportWhetherTheirResponseWasBuilt()
        {
            var failed = 0;
            ServerCommands.OnRequestProcessFailedValidation += _ => failed++;

            // ProcessServerRequest returns whether a response was built; the rejected text returns
            // false and raises the failure event once.
            Assert.True(ServerCommands.ProcessServerRequest(new EchoCommand.Request { text = "valid" }));
            Assert.False(ServerCommands.ProcessServerRequest(new EchoCommand.Request { text = "server-rejects" }));
            Assert.Equal(1, failed);
            Assert.False(ServerCommands.ValidateRequest(new EchoCommand.Request { text = "server-rejects" }).success);

            // Skipping validation lets the same rejected text through, so Executed ends with both
            // texts in order.
            Assert.True(ServerCommands.ProcessServerRequestWithoutValidation(new EchoCommand.Request { text = "server-rejects" }));
            Assert.Equal(new[] { "valid", "server-rejects" }, EchoCommand.Executor.Executed.ConvertAll(x => x.text));
        }

        [Fact]
        public void ServerResponses_FollowTheirTargetRules()
        {
            // SendToAll must get no client list, SendToClients needs a non-empty one, and
            // ExecuteOnServer must get none; each breach throws InvalidOperationException, and
            // nothing is executed or queued by it.
            var response = new EchoCommand.Response { text = "to 0" };
            Assert.Throws<InvalidOperationException>(() => ServerCommands.ProcessServerResponse(response, ResponseProcessType.SendToAll, new[] { 0 }));
            Assert.Throws<InvalidOperationException>(() => ServerCommands.ProcessServerResponse(response, ResponseProcessType.SendToClients, new int[0]));
            Assert.Throws<InvalidOperationException>(() => ServerCommands.ProcessServerResponse(response, ResponseProcessType.ExecuteOnServer, new[] { 0 }));

            // ExecuteOnServer runs its response on the server only. SendToClients to client 0 puts
            // its response in the local client's queue after a tick without running it, so
            // Executed holds just "server only".
            ServerCommands.ProcessServerResponse(new EchoCommand.Response { text = "server only" }, ResponseProcessType.ExecuteOnServer);
            ServerCommands.ProcessServerResponse(response, ResponseProcessType.SendToClients, new[] { 0 });
            _root.Tick();

            Assert.Equal("server only", Assert.Single(EchoCommand.Executor.Executed).text);
            Assert.Equal(1, ClientCommands.QueueCount);
        }

        [Fact]
        public void SyncOnlyMode_DropsOtherResponses_AndClearQueueEmptiesTheQueue()
        {
            // In sync-only mode both responses still arrive in the queue, but processing drops the
            // echo sent with SendToAll and runs only the state command.
            ClientCommands.SetProcessingMode(CommandProcessingMode.AllowOnlySyncCommands);
            ClientCommands.SendRequest(new EchoCommand.Request { text = "dropped", type = ResponseProcessType.SendToAll });
            ClientCommands.SendRequest(new StateCommand.Request { state = 5 });
            _root.Tick();
            Assert.Equal(2, ClientCommands.QueueCount);

            ClientCommands.ProcessQueue();
            ClientCommands.ProcessQueue();

            Assert.Empty(EchoCommand.Executor.Executed);
            Assert.Equal(new[] { 5 }, StateCommand.Executor.Executed);

            // ClearQueue discards the delivered state 6 response, so the following ProcessQueue
            // has nothing to run and the list stays at 5.
            ClientCommands.SendRequest(new StateCommand.Request { state = 6 });
            _root.Tick();
            ClientCommands.ClearQueue();
            ClientCommands.ProcessQueue();
            Assert.Equal(new[] { 5 }, StateCommand.Executor.Executed);
        }

        [Fact]
        public void CommandStatistics_AreWrittenOnlyWhenCollected()
        {
            // A fresh GUID file name keeps this test from reading a file left over from another
            // run.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Before collection is enabled, storing writes no file at all.
            ServerCommands.StoreCommandStatisticsToFile(path);
            Assert.False(File.Exists(path));

            // With collection on, two sends give two usages each to the request, the response and
            // the SerializeAndSend entry, which makes three lines; only the start of each line is
            // checked.
            ServerCommands.EnableCommandStatisticsCollection(true);
            ClientCommands.SendRequest(new EchoCommand.Request { text = "counted" });
            ClientCommands.SendRequest(new EchoCommand.Request { text = "counted" });
            ServerCommands.StoreCommandStatisticsToFile(path);

            var lines = File.ReadAllLines(path);
            // The file is deleted before the asserts, so a failing assert does not leave it in the
            // temp folder.
            File.Delete(path);
            Assert.Equal(3, lines.Length);
            Assert.Contains(lines, line => line.StartsWith("EchoCommand.Request: [Usages: 2]"));
            Assert.Contains(lines, line => line.StartsWith("EchoCommand.Response: [Usages: 2]"));
            Assert.Contains(lines, line => line.StartsWith("EchoCommand.SerializeAndSend: [Usages: 2]"));
        }
    }
}
