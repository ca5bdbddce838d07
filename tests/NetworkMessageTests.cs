/*
 * Checks how a NetworkMessage is split into partial messages, carried through the Photon Hashtable
 * form they are sent in and joined back, and how compression affects it. Text is long enough to
 * split into more than two parts here.
 */
using System;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using Fennelia.Networking;
using Xunit;

namespace LavaNet.Tests
{
    public class NetworkMessageTests
    {
        private static readonly string Text = string.Concat(Enumerable.Range(0, 3000).Select(i => $"line {i};"));

        [Fact]
        public void PartialMessages_SplitIntoHashtables_AndJoinBackInAnyOrder()
        {
            var message = new NetworkMessage("cmd", "log", Encoding.UTF8.GetBytes(Text), false);

            // The 4 passed when splitting becomes each part's ClientId; all parts share one Id and
            // the same total count.
            var parts = PartialNetworkMessage.SplitNetworkMessage(message, 4);
            Assert.True(parts.Length > 2);
            Assert.All(parts, part => Assert.Equal((parts[0].Id, 4, parts.Length), (part.Id, part.ClientId, part.TotalPackages)));

            // The parts go through the hashtable round trip in reverse order, and FromPartials
            // still rebuilds the same message; == then compares it with the original.
            var received = parts.Reverse().Select(part => PartialNetworkMessage.ConvertFromSendableHashtable(part.ConvertToSendableHashtable())).ToList();
            var joined = NetworkMessage.FromPartials(received);

            Assert.Equal(("cmd", "log", Text), (joined.Identifier, joined.LogMessage, joined.DataString));
            Assert.True(joined == message);
        }

        [Fact]
        public void ConvertFromSendableHashtable_ReadsTheLongKeys_AndRefusesAnyOtherShape()
        {
            // Every key is read by its full name and Id is given as a long (3L); once Data is
            // removed, the conversion throws.
            var table = new Hashtable { { "PackageIndex", 1 }, { "TotalPackages", 2 }, { "Id", 3L }, { "ClientId", 4 }, { "Data", new byte[] { 5 } } };
            var part = PartialNetworkMessage.ConvertFromSendableHashtable(table);
            Assert.Equal((1, 2, 3L, 4, (byte)5), (part.PackageIndex, part.TotalPackages, part.Id, part.ClientId, part.Data.Single()));

            table.Remove("Data");
            Assert.Throws<InvalidOperationException>(() => PartialNetworkMessage.ConvertFromSendableHashtable(table));
        }

        [Fact]
        public void CompressedMessage_ReadsBackItsText()
        {
            var bytes = Encoding.UTF8.GetBytes(Text);
            var message = new NetworkMessage("cmd", "log", bytes, true);

            // Compression shrinks this repetitive text below a quarter of its size. DataString
            // still gives back the text, both directly and after a split and join with client id
            // 0.
            Assert.True(message.Data.Length < bytes.Length / 4);
            Assert.Equal(Text, message.DataString);
            Assert.Equal(Text, NetworkMessage.FromPartials(PartialNetworkMessage.SplitNetworkMessage(message, 0).ToList()).DataString);
        }
    }
}
