using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games.Teams;
using Xunit;

namespace LavaNet.Tests
{
    public class OnlinePlayTests
    {
        public OnlinePlayTests()
        {
            EchoCommand.Executor.Executed.Clear();
            StateCommand.Executor.Executed.Clear();
        }

        /// <summary>
        /// ProcessQueue handles one item per call, so each queue is drained in a loop.
        /// </summary>
        private static void ProcessQueues(params Root[] peers)
        {
            foreach (var commands in peers.Select(peer => peer.Game.client.Commands))
            {
                while (commands.QueueCount > 0) commands.ProcessQueue();
            }
        }

        [Fact]
        public void PlayersTeamsAndCommands_RunBetweenTwoPeers()
        {
            // The host's network server compresses what it sends.
            var (host, guest) = Root.OnlineGame();
            Assert.True(host.Game.server.Context.GetInstance<INetworkServer>().ShouldCompressMessages);
            host.Game.client.Players.Setup("Hosty", 0);
            Assert.Equal(Fennelia.Networking.Games.Players.ResponseCodes.Success, Root.Result(guest.Game.client.Players.Setup("Guesty", 0)));
            Assert.Equal(new[] { "Hosty", "Guesty" }, host.Game.client.Players.All.Select(p => p.Name));
            Assert.Equal(new[] { "Hosty", "Guesty" }, guest.Game.client.Players.All.Select(p => p.Name));

            // The guest, client 2, takes team 3. The host cannot join a taken team, and the guest
            // may neither set computer control nor kick: both give InvalidRequest.
            Assert.Equal(ResponseCodes.Success, Root.Result(guest.Game.client.Teams.Join(3)));
            Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(host.Game.client.Teams.Join(3)));
            Assert.Equal(2, host.Game.client.Teams.Get(3).Client);
            Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(guest.Game.client.Teams.SetComputerControlled(3, true)));
            Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(guest.Game.client.Teams.Kick(3)));

            guest.Game.client.Commands.SendRequest(new EchoCommand.Request { text = "from the guest" });
            Root.TickAll(new[] { host, guest });
            ProcessQueues(host, guest);

            // One guest request runs three times: on the server, on the host as master client, and
            // on the guest.
            Assert.Equal(new[] { (true, false), (false, true), (false, false) },
                EchoCommand.Executor.Executed.Select(e => (e.info.isServer, e.info.isMasterClient)));
            Assert.All(EchoCommand.Executor.Executed, e => Assert.Equal("from the guest", e.text));
        }

        [Fact]
        public void SyncCommandProvider_AnswersAJoiningClient()
        {
            // With a sync provider bound, the joining client is answered with a state command, and
            // that is the only state executed.
            var (host, guest) = Root.OnlineGame(container => container.Bind<ISyncCommandProvider>().To<StateSyncProvider>().AsSingle());

            Root.TickAll(new[] { host, guest });
            ProcessQueues(host, guest);

            Assert.Equal(new[] { 102 }, StateCommand.Executor.Executed);
        }

        [Fact]
        public void GuestLeaving_UpdatesTheHost_AndGetsItsTeamsBackWhenItReturns()
        {
            var (host, guest) = Root.OnlineGame();
            var left = new List<int>();
            host.Game.onPlayerLeft += player => left.Add(player.id);
            Root.Result(guest.Game.client.Teams.Join(3));
            var code = host.Game.gameCode;

            // The host hears player 2 leave and team 3 is freed. A second leave fails with
            // UnableToLeaveGame.
            Assert.True(Root.Result(guest.LavaNet.LeaveOnlineGame()).success);

            Assert.Null(guest.LavaNet.currentGame);
            Assert.Equal(new[] { 2 }, left);
            Assert.Equal(new[] { 1 }, host.Game.client.Players.All.Select(p => p.ClientID));
            Assert.False(host.Game.client.Teams.Get(3).HasClient);
            Assert.Equal(NetworkError.UnableToLeaveGame, Root.Result(guest.LavaNet.LeaveOnlineGame()).error);

            // Rejoining with the same code gives the guest team 3 back.
            Assert.True(guest.Join(code).success);

            Assert.Equal(2, host.Game.client.Teams.Get(3).Client);
            Assert.Equal(new[] { 3 }, guest.Game.client.Teams.Joined.Select(t => t.TeamID));

            Root.Result(guest.LavaNet.LeaveOnlineGame());
            // A team removed while the guest was away does not stop the rejoin. The guest then
            // sees seven teams.
            host.Game.server.Teams.Remove(3);
            Assert.True(guest.Join(code).success);
            Assert.Equal(7, guest.Game.client.Teams.Count);
        }

        [Fact]
        public void HostLeaving_MakesTheGuestTheMaster_WhichCanThenCreateAServer()
        {
            var (host, guest) = Root.OnlineGame();
            var game = guest.Game;
            // A guest cannot create a server while the host is present.
            Assert.Throws<InvalidOperationException>(() => game.CreateServer());
            var hostChanges = new List<int>();
            game.onHostChanged += player => hostChanges.Add(player.id);
            IPlayer switched = null;
            game.client.Players.OnHostSwitched += player => switched = player;

            // When the host leaves, the guest becomes host and is told so by both events. It is
            // hosting but has no server until it makes one.
            host.LavaNet.LeaveOnlineGame();

            Assert.Null(host.LavaNet.currentGame);
            Assert.Equal(new[] { 2 }, hostChanges);
            Assert.Equal(2, switched.ClientID);
            Assert.True(game.isHosting);
            Assert.Null(game.server);

            game.CreateServer();

            Assert.Equal(2, Assert.Single(game.server.Players.All).ClientID);
            // The new server holds only player 2. Add("") creates team 0 here.
            Assert.Equal(ResponseCodes.Success, game.server.Teams.ForceJoin(2, game.server.Teams.Add("").TeamID));
            Assert.True(game.client.Teams.IsPlayerInTeam(2, 0));
        }

        [Fact]
        public void RoundTripFigures_AreSampledOnTheClientsTick()
        {
            var (host, guest) = Root.OnlineGame();
            var cloud = host.Container.Resolve<Fennelia.Networking.Photon.PhotonCloud>();
            var commands = guest.Game.client.Commands;
            // Half a second of ticks takes no sample yet. Each later sample is twice the cloud
            // latency: 80, then 20, averaging 50.
            cloud.LatencyMilliseconds = 40;
            guest.Tick(5, 0.1f);
            Assert.Equal((0, 0, 0), (commands.AverageRoundTripTime, commands.MinimumRoundTripTime, commands.MaximumRoundTripTime));

            guest.Tick(1, 1f);
            cloud.LatencyMilliseconds = 10;
            guest.Tick(1, 11f);

            Assert.Equal((50, 20, 80), (commands.AverageRoundTripTime, commands.MinimumRoundTripTime, commands.MaximumRoundTripTime));
        }

        [Fact]
        public void CompressedDispatch_SendsTheMastersMessagesApart_AndThrottlesTheRestByTheConfig()
        {
            var (host, guest) = Root.OnlineGame();
            var peers = new[] { host, guest };
            // GUID text barely compresses, so the broadcast is large.
            var text = string.Concat(Enumerable.Range(0, 100).Select(_ => Guid.NewGuid().ToString()));
            void Broadcast() => host.Game.server.Commands.ProcessServerResponse(new EchoCommand.Response { text = text }, ResponseProcessType.SendToAll);
            (int, int) Queued() => (host.Game.client.Commands.QueueCount, guest.Game.client.Commands.QueueCount);

            // With no limit, both broadcasts reach both clients.
            Broadcast();
            Root.TickAll(peers);
            Broadcast();
            Root.TickAll(peers);
            Assert.Equal((2, 2), Queued());

            // Under a 1 KB/s limit the host's own client still gets both new broadcasts. The guest
            // gets only one, even after three more ticks, until another 1.5 seconds lets the
            // second through.
            host.Config.SetValue("networking.maxKbSentPerSecond", 1);
            Root.TickAll(peers, 1, 2f);
            Broadcast();
            Root.TickAll(peers);
            Broadcast();
            Root.TickAll(peers, 3);
            Assert.Equal((4, 3), Queued());

            Root.TickAll(peers, 1, 1.5f);
            Root.TickAll(peers);
            Assert.Equal((4, 4), Queued());
        }
    }
}
