/*
 * Tests the team managers of a local game built by Root, where the client with ID 0 talks to its
 * own server. Client requests are awaited with Root.Result and checked against the server's answer
 * codes and state. Server calls are checked by reading the client's synced view of the teams.
 * xUnit makes a new TeamTests, and so a new game, for each fact, so the tests share no state.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Games.Teams;
using Xunit;

namespace LavaNet.Tests
{
    public class TeamTests
    {
        /// <summary>
        /// Each test gets a fresh local game, which starts with eight teams as the first assertions
        /// expect.
        /// </summary>
        private readonly IGame _game = new Root().CreateLocalGame();
        private IClientTeamManager Teams => _game.client.Teams;
        private IServerTeamManager ServerTeams => _game.server.Teams;

        /// <summary>
        /// Counts the messages the server receives while the given requests run, by adding a
        /// handler to the server context's INetworkServer. A result of zero shows the requests were
        /// answered without reaching the server.
        /// </summary>
        private int CountMessagesToServer(Action requests)
        {
            int count = 0;
            _game.server.Context.GetInstance<INetworkServer>().onMessageReceived += (_, _) => count++;
            requests();
            return count;
        }

        [Fact]
        public void ClientRequests_AreAnsweredWithTheServersCode()
        {
            // The local client has ID 0, so joining team 1 shows up on the server as player 0 in
            // team 1.
            Assert.Equal(8, Teams.Count);
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Join(1)));
            Assert.Equal(new[] { 1 }, Array.ConvertAll(Teams.Joined, t => t.TeamID));
            Assert.True(ServerTeams.IsPlayerInTeam(0, 1));

            // A password set by a member stays on the team after that member leaves: rejoining
            // without it gives WrongPassword, and with it gives Success.
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetPassword(1, "pw")));
            Assert.True(Teams.Get(1).IsPasswordProtected);
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Leave(1)));
            Assert.Empty(Teams.Joined);
            Assert.Equal(ResponseCodes.WrongPassword, Root.Result(Teams.Join(1)));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Join(1, "pw")));

            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetName(1, "Reds")));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetColor(1, 9)));
            Assert.Equal(("Reds", 9), (Teams.Get(1).Name, Teams.Get(1).Color));

            // SetId moves the team to ID 20 together with its member and password. ID 1 no longer
            // resolves, team 20 still holds client 0, and a rejoin still needs the password.
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetId(1, 20)));
            Assert.Null(Teams.Get(1));
            Assert.Equal(0, Teams.Get(20).Client);
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Leave(20)));
            Assert.Equal(ResponseCodes.WrongPassword, Root.Result(Teams.Join(20)));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Join(20, "pw")));
            // Team 2 has no password, so after it becomes 21 a plain Join succeeds.
            Root.Result(Teams.Join(2));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetId(2, 21)));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Leave(21)));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Join(21)));

            // Turning on computer control a second time is refused as InvalidRequest, and a
            // computer-controlled team reports no client.
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetComputerControlled(20, true)));
            Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.SetComputerControlled(20, true)));
            Assert.True(Teams.Get(20).IsComputerControlled);
            Assert.False(Teams.Get(20).HasClient);

            // Kick ends computer control, so with nothing left to kick a second Kick is
            // InvalidRequest.
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Kick(20)));
            Assert.False(Teams.Get(20).IsComputerControlled);
            Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.Kick(20)));
        }

        [Fact]
        public void ClientRequests_ThatCannotSucceed_AreRefusedLocally()
        {
            // Being in team 2 and not in team 3 sets up the cases below. Joining 2 again and every
            // change to 3 give InvalidRequest, while ID 42 does not exist and gives TeamNotFound.
            Root.Result(Teams.Join(2));

            var sent = CountMessagesToServer(() =>
            {
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.Join(2)));
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.Leave(3)));
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.SetPassword(3, "pw")));
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.SetName(3, "name")));
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.SetColor(3, 1)));
                Assert.Equal(ResponseCodes.InvalidRequest, Root.Result(Teams.SetId(3, 30)));

                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.Join(42)));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.Leave(42)));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.SetPassword(42, "pw")));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.SetName(42, "name")));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.SetColor(42, 1)));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.SetComputerControlled(42, true)));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.Kick(42)));
                Assert.Equal(ResponseCodes.TeamNotFound, Root.Result(Teams.SetId(42, 30)));
            });

            // None of these refusals was sent, so the client checks its own copy of the teams
            // before asking the server.
            Assert.Equal(0, sent);
        }

        [Fact]
        public void ServerCalls_AreSyncedToTheClient()
        {
            // Server adds take IDs after the eight defaults (8, 9 and 10 below), and the client
            // sees each new team at once.
            Assert.Equal(8, ServerTeams.Add("Blues").TeamID);
            Assert.Equal("Blues", Teams.Get(8).Name);
            Assert.Equal(9, ServerTeams.Add(9).Color);
            // A second Add(9) returns null rather than adding another team.
            Assert.Null(ServerTeams.Add(9));
            Assert.Equal(10, ServerTeams.Add("").TeamID);
            Assert.Equal(15, ServerTeams.Add(15).Color);
            var added = new Team(16);
            Assert.Same(added, ServerTeams.Add(added));
            // The eight defaults plus the five adds that succeeded give 13.
            Assert.Equal(13, Teams.Count);

            // Forcing a join the player already has, or a leave it already made, gives
            // InvalidRequest. Between the two, the member's password stays on the team, so the
            // later Join needs it.
            Assert.Equal(ResponseCodes.Success, ServerTeams.ForceJoin(0, 16));
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.ForceJoin(0, 16));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.SetPassword(16, "pw")));
            Assert.Equal(ResponseCodes.Success, ServerTeams.ForceLeave(0, 16));
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.ForceLeave(0, 16));
            Assert.Equal(ResponseCodes.Success, Root.Result(Teams.Join(16, "pw")));

            // ClearTeam removes the members; on an already empty team it reports InvalidRequest.
            Assert.Equal(ResponseCodes.Success, ServerTeams.ClearTeam(16));
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.ClearTeam(16));
            Assert.False(Teams.Get(16).HasClient);

            // Setting a name or color to its current value is InvalidRequest, so the second call
            // of each pair fails.
            Assert.Equal(ResponseCodes.Success, ServerTeams.SetName(16, "Greens"));
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.SetName(16, "Greens"));
            Assert.Equal(ResponseCodes.Success, ServerTeams.SetColor(16, 2));
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.SetColor(16, 2));
            Assert.Equal(("Greens", 2), (Teams.Get(16).Name, Teams.Get(16).Color));

            // KickTeam on a team with neither a member nor computer control is InvalidRequest.
            // Once the team is computer controlled, the kick succeeds and ends that control.
            Assert.Equal(ResponseCodes.InvalidRequest, ServerTeams.KickTeam(16));
            Assert.Equal(ResponseCodes.Success, ServerTeams.SetComputerControlled(16, true));
            Assert.True(Teams.Get(16).IsComputerControlled);
            Assert.Equal(ResponseCodes.Success, ServerTeams.KickTeam(16));
            Assert.False(Teams.Get(16).IsComputerControlled);

            // Team 0 gets a member and team 1 gets computer control, so RemoveAllEmpty keeps just
            // those two and All becomes 0 and 1. Removing 2 a second time gives TeamNotFound.
            ServerTeams.ForceJoin(0, 0);
            ServerTeams.SetComputerControlled(1, true);
            Assert.Equal(ResponseCodes.Success, ServerTeams.Remove(2));
            Assert.Equal(ResponseCodes.TeamNotFound, ServerTeams.Remove(2));
            Assert.Equal(ResponseCodes.Success, ServerTeams.RemoveAllEmpty());
            Assert.Equal(new[] { 0, 1 }, Array.ConvertAll(Teams.All, t => t.TeamID));

            // Every server call on the missing ID 42 answers TeamNotFound.
            foreach (var teamCall in new Func<ResponseCodes>[] { () => ServerTeams.ForceJoin(0, 42), () => ServerTeams.ForceLeave(0, 42),
                () => ServerTeams.ClearTeam(42), () => ServerTeams.SetComputerControlled(42, true), () => ServerTeams.SetName(42, "x"),
                () => ServerTeams.SetColor(42, 1), () => ServerTeams.KickTeam(42) })
            {
                Assert.Equal(ResponseCodes.TeamNotFound, teamCall());
            }

            // In the local game, client 0 is the master client and client 1 is not.
            Assert.True(ServerTeams.IsMasterClient(0));
            Assert.False(ServerTeams.IsMasterClient(1));
        }
    }
}
