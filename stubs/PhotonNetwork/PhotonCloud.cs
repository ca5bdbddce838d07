// Stand-in for the game's Photon network layer: a plain in-memory network in one process. One
// PhotonCloud stands for the cloud and is shared; each peer has its own PhotonNetworkManager on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;

namespace Fennelia.Networking.Photon
{
    public class PhotonCloud
    {
        internal readonly List<PhotonNetworkManager> Peers = new List<PhotonNetworkManager>();
        internal readonly List<PhotonRoom> Rooms = new List<PhotonRoom>();
        private readonly Random _random = new Random();

        /// <summary>
        /// The one-way delay of the simulated network in milliseconds; a round trip takes twice
        /// this. Messages are still handed on at once.
        /// </summary>
        public int LatencyMilliseconds { get; set; }

        /// <summary>
        /// A game's id is its code: six characters that no other game has.
        /// </summary>
        internal string NewGameId()
        {
            string id;
            do
            {
                id = new string(Enumerable.Range(0, 6).Select(_ => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[_random.Next(36)]).ToArray());
            } while (Rooms.Any(room => room.Id == id));
            return id;
        }

        /// <summary>
        /// Tells every peer in the room's lobby and region the games that lobby now lists.
        /// </summary>
        internal void LobbyChanged(PhotonRoom room)
        {
            foreach (var peer in Peers.Where(peer => peer.currentLobby == room.Lobby && peer.currentRegion == room.Region).ToArray())
            {
                peer.GamesListUpdated.SafeInvoke(peer.Listed(room.Lobby).ToArray());
            }
        }

        /// <summary>
        /// Carries a message as Photon does: split into partial messages, each sent as a hashtable,
        /// joined back on arrival.
        /// </summary>
        internal static NetworkMessage Transmit(NetworkMessage message, int senderId)
        {
            var sent = PartialNetworkMessage.SplitNetworkMessage(message, senderId).Select(part => part.ConvertToSendableHashtable()).ToList();
            return NetworkMessage.FromPartials(sent.Select(PartialNetworkMessage.ConvertFromSendableHashtable).ToList());
        }
    }

    /// <summary>
    /// A game in the cloud, as the lobby lists it. Its custom properties hold the name (gn),
    /// invite-only flag (ivo), platform (pn), application version (av), type (gt) and realm (cr).
    /// </summary>
    internal class PhotonRoom : INetworkGameInfo
    {
        public readonly PhotonCloud Cloud;
        public readonly string Id;
        public readonly NetworkRegion Region;
        public readonly string Lobby;
        public readonly Dictionary<string, object> Properties;
        /// <summary>
        /// Each member's own view of the game, in the order they entered.
        /// </summary>
        public readonly List<PhotonGame> Members = new List<PhotonGame>();
        /// <summary>
        /// Actor ids by user id, so a user who comes back gets its old id.
        /// </summary>
        public readonly Dictionary<string, int> ActorIds = new Dictionary<string, int>();
        public int MasterClientId;
        public bool Visible;
        public bool Open;
        public int Max = LavaNetConstants.MAX_PLAYERS;

        public PhotonRoom(PhotonCloud cloud, NetworkRegion region, string lobby, CreateGameSettings settings)
        {
            Cloud = cloud;
            Id = cloud.NewGameId();
            Region = region;
            Lobby = lobby;
            Properties = new Dictionary<string, object>(settings.CustomProperties);
            Visible = settings.IsVisible;
            Open = settings.IsOpen;
        }

        public T Get<T>(string key) => Properties.TryGetValue(key, out var value) && value is T typed ? typed : default;

        /// <summary>
        /// Tells every member that the game changed, and the lobby that lists it.
        /// </summary>
        public void Changed(params string[] keys)
        {
            foreach (var member in Members.ToArray())
            {
                member.onUpdated.SafeInvoke();
                if (keys.Length > 0) member.onPropertiesUpdated.SafeInvoke(keys);
            }
            Cloud.LobbyChanged(this);
        }

        public PhotonGame Member(int actorId) => Members.FirstOrDefault(member => member.LocalId == actorId);

        /// <summary>
        /// The joiner is announced to the others: their servers' connect events (early first), then
        /// their games' onPlayerJoined.
        /// </summary>
        public void Announce(PhotonGame joiner)
        {
            foreach (var member in Members.Where(member => member != joiner).ToArray())
            {
                member.server.onClientConnectedEarly.SafeInvoke(joiner.LocalId);
                member.server.onClientConnected.SafeInvoke(joiner.LocalId);
                member.LogActivity($"Player {joiner.LocalId} joined");
                member.onPlayerJoined.SafeInvoke(member.PlayerOf(joiner));
            }
            Changed();
        }

        /// <summary>
        /// The leaver is dropped and the others hear of it; when the master leaves, the next member
        /// becomes master and its server turns active. The last one out closes the game.
        /// </summary>
        public void Remove(PhotonGame leaver)
        {
            Members.Remove(leaver);
            if (Members.Count == 0)
            {
                Cloud.Rooms.Remove(this);
            }

            foreach (var member in Members.ToArray())
            {
                member.server.onClientDisconnectedEarly.SafeInvoke(leaver.LocalId);
                member.server.onClientDisconnected.SafeInvoke(leaver.LocalId);
                member.LogActivity($"Player {leaver.LocalId} left");
                member.onPlayerLeft.SafeInvoke(member.PlayerOf(leaver));
            }

            if (leaver.LocalId == MasterClientId && Members.Count > 0)
            {
                MasterClientId = Members[0].LocalId;
                foreach (var member in Members.ToArray())
                {
                    var master = member.PlayerOf(Members[0]);
                    member.server.onHostSwitched.SafeInvoke(MasterClientId);
                    member.client.OnHostSwitched.SafeInvoke(master);
                    member.LogActivity($"Player {MasterClientId} is the host");
                    member.onHostChanged.SafeInvoke(master);
                }
            }
            Changed();
        }

        // INetworkGameInfo
        public string GameId => Id;
        public string GameName => Get<string>("gn");
        public string PlatformName => Get<string>("pn");
        public byte GameType => Get<byte>("gt");
        public byte CrossplayRealm => Get<byte>("cr");
        public int PlayerCount => Members.Count;
        public bool IsVisible => Visible;
        public bool IsInviteOnly => Get<bool>("ivo");
        public bool IsOpen => Open;
        public int MaxPlayers => Max;
        public string ApplicationVersion => Get<string>("av");
    }
}
