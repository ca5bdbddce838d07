/*
 * Runs online flows against a shared PhotonCloud. Every Root built with _cloud is a separate peer
 * that sees the same rooms, so hosts, guests and watchers can meet. Connects and joins stay
 * pending until the peer ticks. The tests cover connecting and lobbies, listing games, joining and
 * its failure cases, join-random-or-create and the friend lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Photon;
using Xunit;

namespace LavaNet.Tests
{
    public class OnlineTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own cloud and no
        /// rooms carry over.
        /// </summary>
        private readonly PhotonCloud _cloud = new PhotonCloud();

        [Fact]
        public void Connect_Lobby_Disconnect_Reconnect_AndAbort()
        {
            var peer = new Root(_cloud);
            var lavaNet = peer.LavaNet;
            Assert.True(lavaNet.supportsOnline);

            // The connect stays pending until the peer ticks. A second connect in the meantime
            // fails with OperationAlreadyInProgress, and one after success fails with
            // AlreadyConnected.
            var connect = lavaNet.ConnectOnline("user", "Nick", NetworkRegion.Japan, default);
            Assert.False(lavaNet.isConnected);
            Assert.Equal(NetworkError.OperationAlreadyInProgress, Root.Result(lavaNet.ConnectOnline("user", "Nick", NetworkRegion.Japan, default)).error);
            peer.Tick();
            Assert.True(Root.Result(connect).success);
            Assert.Equal((true, NetworkRegion.Japan), (lavaNet.isConnected, lavaNet.currentRegion));
            Assert.Equal(NetworkError.AlreadyConnected, Root.Result(lavaNet.ConnectOnline("user", "Nick", NetworkRegion.Japan, default)).error);

            // Lobby membership is checked against both the region and the lobby name, so asking
            // about Europe gives false.
            Assert.True(Root.Result(lavaNet.JoinOnlineLobby("main")).success);
            Assert.True(lavaNet.IsConnectedAndIsInLobby(NetworkRegion.Japan, "main"));
            Assert.False(lavaNet.IsConnectedAndIsInLobby(NetworkRegion.Europe, "main"));
            Assert.True(Root.Result(lavaNet.LeaveOnlineLobby()).success);
            Assert.False(lavaNet.isInLobby);

            // After disconnecting, lobby calls fail with NotConnected; ReconnectOnline completes
            // on the next tick and keeps Japan as the region.
            lavaNet.DisconnectOnline();
            Assert.False(lavaNet.isConnected);
            Assert.Equal(NetworkError.NotConnected, Root.Result(lavaNet.JoinOnlineLobby("main")).error);
            var reconnect = lavaNet.ReconnectOnline();
            peer.Tick();
            Assert.True(Root.Result(reconnect).success);
            Assert.Equal(NetworkRegion.Japan, lavaNet.currentRegion);

            // A second peer's connect, aborted before any tick, ends with NotConnected. A peer
            // that never connected cannot reconnect.
            var other = new Root(_cloud).LavaNet;
            var aborted = other.ConnectOnline("other", "Other", NetworkRegion.Japan, default);
            other.AbortAnyConnectAttempt();
            Root.TickAll(new[] { peer });
            Assert.Equal((false, NetworkError.NotConnected), (Root.Result(aborted).success, Root.Result(aborted).error));
            Assert.False(other.isConnected);
            Assert.Equal(NetworkError.NotConnected, Root.Result(new Root(_cloud).LavaNet.ReconnectOnline()).error);
        }

        [Fact]
        public void ListGames_FiltersByName_AndTheLobbyHearsOfNewGames()
        {
            // The watcher joins lobby "main" before any game is hosted, so GameListUpdated reports
            // the games that appear there.
            var watcher = new Root(_cloud).Connect("watcher");
            watcher.LavaNet.JoinOnlineLobby("main");
            var updates = new List<INetworkGameInfo[]>();
            watcher.LavaNet.GameListUpdated += updates.Add;

            var host = new Root(_cloud).Connect("host");
            var settings = Root.Settings("Alpha Match");
            settings.UniqueLobbyId = "main";
            var game = host.Host(settings);
            // Of the three Alpha games, only the visible one in lobby "main" is listed; the hidden
            // one and the one with no UniqueLobbyId set are left out. The name filter matches
            // "alpha" against "Alpha Match" regardless of case.
            var hidden = Root.Settings("Alpha Hidden");
            hidden.IsVisible = false;
            new Root(_cloud).Connect("hider").Host(hidden);
            new Root(_cloud).Connect("elsewhere").Host(Root.Settings("Alpha Elsewhere"));

            Assert.Equal(game.gameCode, Assert.Single(updates.Last()).GameId);
            var listed = Assert.Single(Root.Result(watcher.LavaNet.ListGames("alpha")).value);
            Assert.Equal(("Alpha Match", 1, UnityEngine.Application.version), (listed.GameName, listed.PlayerCount, listed.ApplicationVersion));
            Assert.Empty(Root.Result(watcher.LavaNet.ListGames("beta")).value);
            Assert.Single(Root.Result(watcher.LavaNet.ListGames()).value);
            // A peer that is not connected gets NotConnected from ListGames.
            Assert.Equal(NetworkError.NotConnected, Root.Result(new Root(_cloud).LavaNet.ListGames()).error);
        }

        [Fact]
        public void JoinOnlineGame_CompletesOnceTheGuestHasSynced()
        {
            var host = new Root(_cloud).Connect("host");
            var hostGame = host.Host();
            Assert.True(hostGame.isHosting && hostGame.isOnline);
            Assert.Equal(8, hostGame.server.Teams.Count);

            var guest = new Root(_cloud).Connect("guest");
            // The join has no value until the guest ticks. The callback passed to Wait runs on
            // completion and already sees the 8 synced teams.
            var join = guest.LavaNet.JoinOnlineGame(hostGame.gameCode);
            Assert.Null(Root.Result(join).value);
            hostGame.client.Players.Setup("Hosty", 0);
            int teamsOnCompletion = -1;
            join.Wait(response => teamsOnCompletion = response.value.client.Teams.Count);

            guest.Tick();
            Assert.Equal(8, teamsOnCompletion);

            var guestGame = Root.Result(join).value;
            Assert.Same(guestGame, guest.Game);
            Assert.False(guestGame.isHosting);
            Assert.Equal(8, guestGame.client.Teams.Count);
            Assert.Equal(new[] { 1, 2 }, guestGame.client.Players.All.Select(p => p.ClientID));
            Assert.Equal(2, hostGame.properties.playerCount);
        }

        [Fact]
        public void JoinOnlineGame_FailsForAnotherVersion_AndAMissingClosedOrFullGame()
        {
            // Each call connects a new peer with a unique user id and tries to join; a null game
            // is joined with a code that no room has.
            AsyncNetworkResponse<IGame> JoinNew(IGame game) => new Root(_cloud).Connect("joiner" + Guid.NewGuid()).Join(game?.gameCode ?? "NOGAME");

            // A game hosted with another version refuses the join with
            // FailedToJoinBecauseOfApplicationVersionMismatch; leaving afterwards still succeeds.
            var other = new Root(_cloud).Connect("other").Host(Root.Settings(version: "0.0.0-other"));
            var mismatched = new Root(_cloud).Connect("mismatched");
            Assert.Equal(NetworkError.FailedToJoinBecauseOfApplicationVersionMismatch, mismatched.Join(other.gameCode).error);
            Assert.True(Root.Result(mismatched.LavaNet.LeaveOnlineGame()).success);
            Assert.Equal(NetworkError.GameDoesNotExist, JoinNew(null).error);

            var closed = new Root(_cloud).Connect("closer").Host();
            // Closing a room, or capping it at the host's single player, makes later joins fail
            // with GameIsClosed or GameIsFull and a null game.
            closed.properties.isOpen = false;
            Assert.Equal(NetworkError.GameIsClosed, JoinNew(closed).error);

            var full = new Root(_cloud).Connect("filler").Host();
            full.properties.maxPlayers = 1;
            var refused = JoinNew(full);
            Assert.Equal((false, NetworkError.GameIsFull, (IGame)null), (refused.success, refused.error, refused.value));
        }

        [Fact]
        public void JoinOnlineRandomOrCreateGame_JoinsAMatchingGame_ElseCreatesOne()
        {
            var host = new Root(_cloud).Connect("host");
            var settings = Root.Settings();
            // Game type 4 is matched through the custom property "gt" as a byte, together with the
            // application version, so the guest joins the host's room instead of creating one.
            settings.SetGameType(4);
            var hostGame = host.Host(settings);

            var guest = new Root(_cloud).Connect("guest");
            var wanted = new JoinRandomGameSettings();
            wanted.SetApplicationVersion(UnityEngine.Application.version);
            wanted.ExpectedCustomProperties.Add("gt", (byte)4);
            var joined = guest.LavaNet.JoinOnlineRandomOrCreateGame(wanted, Root.Settings());
            guest.Tick();
            Assert.Equal(hostGame.gameCode, Root.Result(joined).value.gameCode);

            var third = new Root(_cloud).Connect("third");
            // No room has type 5, so a new room is created from the given settings and hosted by
            // the third peer.
            var unmatched = new JoinRandomGameSettings();
            unmatched.ExpectedCustomProperties.Add("gt", (byte)5);
            var created = Root.Result(third.LavaNet.JoinOnlineRandomOrCreateGame(unmatched, Root.Settings("Fresh"))).value;
            Assert.NotEqual(hostGame.gameCode, created.gameCode);
            Assert.True(created.isHosting);
            Assert.Equal("Fresh", created.properties.gameName);
        }

        [Fact]
        public void FindOnlineFriends_TellsWhoIsOnline_AndInWhichGame()
        {
            // The guest leaves the game but stays connected, so the lookup reports the guest
            // online with no game, the host online in its game, and an unknown id offline.
            var (host, guest) = Root.OnlineGame();
            guest.LavaNet.LeaveOnlineGame();

            var friends = Root.Result(guest.LavaNet.FindOnlineFriends(new[] { "host", "guest", "nobody" })).value;

            Assert.Equal(new[] { ("host", true, host.Game.gameCode), ("guest", true, (string)null), ("nobody", false, null) },
                friends.Select(f => (f.userId, f.isOnline, f.game)));
        }
    }
}
