/*
 * Covers the shared parts of a local game: the property store with its per-key and global update
 * callbacks, the client's message processor, installers supplied by the caller, disbanding,
 * replacing the server and the static verbose-logging switches. Each test builds its own Root and
 * local game. The Installer class lets one test see which contexts received installers.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Messages;
using Xunit;
using Zenject;

namespace LavaNet.Tests
{
    public class GameTests
    {
        /// <summary>
        /// One instance serves as both the server and the client installer; it records each context
        /// it installs into after binding a Service there.
        /// </summary>
        private class Installer : IServerContextInstaller, IClientContextInstaller
        {
            public readonly List<IContext> Installed = new List<IContext>();

            public void Install(DiContainer container, bool isEditor)
            {
                container.BindInterfacesAndSelfTo<ContextTests.Service>().AsSingle();
                Installed.Add(container.Resolve<IContext>());
            }
        }

        [Fact]
        public void GameProperties_AreSetAndRemoved_WithPerKeyCallbacks()
        {
            var properties = new Root().CreateLocalGame().properties;
            var calls = new List<string>();
            Action onScore = () => calls.Add("score");
            Action once = null;
            // The once handler unregisters itself while the "score" callbacks are running. The
            // expected order shows it ran first, then onScore, then the global OnUpdated, and
            // never again.
            once = () => { calls.Add("once"); properties.UnregisterForUpdates(once); };
            properties.RegisterForUpdates("score", once);
            properties.RegisterForUpdates("score", onScore);
            properties.OnUpdated += () => calls.Add("any");

            // Reading the stored int as a string gives null rather than throwing.
            Assert.True(Root.Result(properties.Set("score", 5)).success);
            Assert.Equal(5, properties.Get<int>("score"));
            Assert.Null(properties.Get<string>("score"));
            // Setting another key fires only the global handler, which gives the second "any".
            Root.Result(properties.Set("other", 1));
            Assert.Equal(new[] { "once", "score", "any", "any" }, calls);

            properties.UnregisterForUpdates(onScore);
            // Removing a key fires the global handler again. Afterwards Get gives 0, and a second
            // Remove fails with InvalidOperation and fires nothing.
            Assert.True(Root.Result(properties.Remove("score")).success);
            Assert.Equal(0, properties.Get<int>("score"));
            var missing = Root.Result(properties.Remove("score"));
            Assert.Equal((false, nameof(NetworkError.InvalidOperation)), (missing.success, missing.error));
            Assert.Equal(new[] { "once", "score", "any", "any", "any" }, calls);
        }

        [Fact]
        public void SimpleMessages_GoThroughTheClientsMessageProcessor()
        {
            var messages = new Root().CreateLocalGame().client.Context.GetInstance<IMessageProcessor>();
            var received = new List<Message>();
            messages.onMessageReceived += received.Add;

            // A message sent to client 0 of a local game reaches this same client's processor, so
            // onMessageReceived sees a message equal to the one sent.
            messages.Send(new Message(7, "ping"), new[] { 0 }, reliable: true);

            Assert.Equal(new[] { new Message(7, "ping") }, received);
        }

        [Fact]
        public void CallersInstallers_AreInstalledIntoEveryContext_AndDisbandDisposesThem()
        {
            var root = new Root();
            var installer = new Installer();
            // The installers are bound in the root before the game is created; they are then
            // installed into the client context first and the server context second.
            root.Container.Bind<IServerContextInstaller>().FromInstance(installer);
            root.Container.Bind<IClientContextInstaller>().FromInstance(installer);
            var game = root.CreateLocalGame();
            Assert.Equal(new[] { game.client.Context, game.server.Context }, installer.Installed);
            var services = Array.ConvertAll(installer.Installed.ToArray(), context => context.GetInstance<ContextTests.Service>());

            IGame disbanded = null;
            game.onDisbanded += g => disbanded = g;
            // Disband raises onDisbanded with the game, clears currentGame, disposes the service
            // installed in each context and leaves client.Context null.
            game.Disband();

            Assert.Same(game, disbanded);
            Assert.Null(root.LavaNet.currentGame);
            Assert.False(game.IsActive);
            Assert.All(services, service => Assert.True(service.Disposed));
            Assert.Null(game.client.Context);
        }

        [Fact]
        public void DisposeServer_DropsTheServer_AndCreateServerMakesANewOne()
        {
            var game = new Root().CreateLocalGame();
            var servers = new List<IServer>();
            game.OnServerChanged += servers.Add;

            // OnServerChanged fires with null when the server is disposed and with the new server
            // when one is created; the new server holds only player 0, and the game counts as
            // hosting again.
            game.DisposeServer();
            Assert.Null(game.server);
            game.CreateServer();

            Assert.Equal(2, servers.Count);
            Assert.Null(servers[0]);
            Assert.Same(game.server, servers[1]);
            Assert.Equal(0, Assert.Single(game.server.Players.All).ClientID);
            Assert.True(game.isHosting);
        }

        [Fact]
        public void VerboseSwitches_AreKeptByKey_AndTurnOnTheirLogs()
        {
            var game = new Root().CreateLocalGame();
            // Console.Out is process-wide, so it is captured here and restored in finally even if
            // an assert fails.
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The switches are static and kept per key: turning on the client switch leaves
                // the server switch off. Only the first send, made while the switch is on, writes
                // a "Sending <b>Request</b>" line.
                LavaNetSettings.EnableClientCommandProcessorVerboseLogging = true;
                Assert.True(LavaNetSettings.EnableClientCommandProcessorVerboseLogging);
                Assert.False(LavaNetSettings.EnableServerCommandProcessorVerboseLogging);
                game.client.Commands.SendRequest(new EchoCommand.Request { text = "logged" });
                LavaNetSettings.EnableClientCommandProcessorVerboseLogging = false;
                game.client.Commands.SendRequest(new EchoCommand.Request { text = "quiet" });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Single(output.ToString().Split('\n'), line => line.Contains("Sending <b>Request</b>"));
        }
    }
}
