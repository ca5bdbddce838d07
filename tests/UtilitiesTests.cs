/*
 * Checks two utilities. Waiters on the Async handle all get the value, whether added before or
 * after Complete. The resolved IJsonSerializer writes serialized fields rather than properties,
 * and replaces lists when overwriting.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;
using Xunit;

namespace LavaNet.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void Async_CallsEveryWaiter_BeforeAndAfterCompletion()
        {
            var async = new Async<int>();
            var results = new List<int>();
            async.Wait(results.Add);
            async.Wait(results.Add);
            Assert.Empty(results);

            // The two earlier waiters fire on Complete and the later one runs at once, giving 7
            // three times.
            async.Complete(7);
            async.Wait(results.Add);

            Assert.Equal(new[] { 7, 7, 7 }, results);

            int calls = 0;
            var plain = new Async();
            plain.Wait(() => calls++);
            plain.Complete();
            Async.MakePrecompleted().Wait(() => calls++);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void JsonSerializer_KeepsSerializedFields_AndOverwriteReplacesLists()
        {
            var serializer = new Root().Container.Resolve<IJsonSerializer>();

            // Team: private [SerializeField] fields, no parameterless constructor, no properties.
            var team = new Team(4, 2);
            team.SetTeamId(5);
            // The JSON holds the private fields, not a TeamID name, yet reading it back restores
            // ID 5, color 4 and client 2.
            var json = serializer.ToJson(team);
            Assert.DoesNotContain("TeamID", json);
            var read = serializer.FromJson<Team>(json);
            Assert.Equal((5, 4, 2), (read.TeamID, read.Color, read.Client));

            // NetworkMessage: its decoded cache is not written.
            var message = new NetworkMessage("id", "log", new byte[] { 1, 2 }, false);
            Assert.Equal(new byte[] { 1, 2 }, message.Data);
            Assert.DoesNotContain("_cachedData", serializer.ToJson(message));

            var batch = new BatchedNetworkMessageData(true, null);
            batch.Messages.Add(message);
            var twice = new BatchedNetworkMessageData(false, new[] { 1 });
            twice.Messages.AddRange(new[] { message, message });
            // Overwriting replaces the list instead of appending: the two messages become batch's
            // single one, and SendToAll takes batch's true.
            serializer.FromJsonOverwrite(serializer.ToJson(batch), twice);
            Assert.Single(twice.Messages);
            Assert.True(twice.SendToAll);
        }
    }
}
