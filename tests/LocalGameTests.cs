/*
 * Checks what CreateLocalGame gives without an online service: a hosted, offline game set as
 * current, with the given game type, a 12-character game code and eight server teams, while
 * supportsOnline stays false.
 */
using Fennelia.Networking;
using Xunit;

namespace LavaNet.Tests
{
    public class LocalGameTests
    {
        [Fact]
        public void CreateLocalGame_HostsAGameWithEightTeams()
        {
            var root = new Root();
            var lavaNet = root.LavaNet;

            var response = Root.Result(lavaNet.CreateLocalGame(3));

            Assert.True(response.success);
            Assert.Same(response.value, lavaNet.currentGame);
            Assert.True(response.value.isHosting);
            Assert.False(response.value.isOnline);
            Assert.Equal(12, response.value.gameCode.Length);
            Assert.Equal(3, response.value.properties.gameType);
            Assert.Equal(8, response.value.server.Teams.Count);
            Assert.False(lavaNet.supportsOnline);
        }
    }
}
