/*
 * Checks the player roster of a local game, in which the host's own client is player 0. Setup can
 * be called again to change the name and addons without a second connect event. Kicking an unknown
 * ID changes nothing, while kicking player 0 empties both the server and the client roster.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Games.Players;
using Xunit;

namespace LavaNet.Tests
{
    public class PlayerTests
    {
        private readonly IGame _game = new Root().CreateLocalGame();

        [Fact]
        public void Setup_AnswersSuccess_NamesThePlayer_AndConnectsItOnce()
        {
            var connected = new List<string>();
            _game.server.Players.OnPlayerConnected += player => connected.Add(player.Name);
            Assert.Equal(1, _game.client.Players.Count);

            // Both calls answer Success. OnPlayerConnected fires only for the first call, with the
            // first name, while the player keeps the latest name and addons.
            Assert.Equal(ResponseCodes.Success, Root.Result(_game.client.Players.Setup("Alice", 3)));
            Assert.Equal(ResponseCodes.Success, Root.Result(_game.client.Players.Setup("Alice B", 4)));

            var local = _game.client.Players.LocalPlayer;
            Assert.Equal((0, "Alice B", 4), (local.ClientID, local.Name, local.Addons));
            Assert.Equal(1, _game.client.Players.Count);
            Assert.Equal(0, _game.client.ClientID);
            Assert.Equal("Alice", Assert.Single(connected));
        }

        [Fact]
        public void Kick_DropsThePlayerFromTheRoster_AndAnUnknownIdDoesNothing()
        {
            var disconnected = new List<IPlayer>();
            _game.server.Players.OnPlayerDisconnected += disconnected.Add;

            // No player has client ID 5, so no disconnect event fires and the roster is unchanged.
            _game.server.Players.Kick(5);
            Assert.Equal(1, _game.client.Players.Count);
            Assert.Empty(disconnected);

            // Kicking the local player leaves LocalPlayer null and raises OnPlayerDisconnected
            // with that player.
            _game.server.Players.Kick(0);

            Assert.Equal(0, _game.server.Players.Count);
            Assert.Empty(_game.client.Players.All);
            Assert.Null(_game.client.Players.LocalPlayer);
            Assert.Equal(0, Assert.Single(disconnected).ClientID);
        }
    }
}
