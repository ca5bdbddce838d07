// Stand-in for the game's Photon network layer: one peer's view of a game in the in-memory cloud,
// with the peer's client, its server (active while it is the master client) and the players.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;

namespace Fennelia.Networking.Photon
{
    internal class PhotonGame : INetworkGame
    {
        private readonly PhotonNetworkManager _manager;
        private readonly PhotonRoom _room;
        private readonly Dictionary<PhotonGame, PhotonPlayer> _players = new Dictionary<PhotonGame, PhotonPlayer>();
        private readonly List<string> _activityLog = new List<string>();

        public readonly int LocalId;
        public readonly string UserId;
        public readonly string Nickname;
        /// <summary>
        /// The local player's properties, as every member sees them.
        /// </summary>
        public readonly Dictionary<string, object> PlayerProperties = new Dictionary<string, object>();

        public PhotonGame(PhotonNetworkManager manager, PhotonRoom room, int localId)
        {
            _manager = manager;
            _room = room;
            LocalId = localId;
            UserId = manager.UserId;
            Nickname = manager.Nickname;
            client = new PhotonClient(this, room, manager);
            server = new PhotonServer(this, room, manager);
        }

        public bool InRoom => _room.Members.Contains(this);

        public PhotonPlayer PlayerOf(PhotonGame member)
        {
            if (!_players.TryGetValue(member, out var player))
            {
                _players.Add(member, player = new PhotonPlayer(this, member, _room));
            }
            return player;
        }

        public Action<string, string> onDisconnected { get; set; }
        public Action onUpdated { get; set; }
        public Action<INetworkPlayer> onPlayerJoined { get; set; }
        public Action<INetworkPlayer> onPlayerLeft { get; set; }
        public Action<INetworkPlayer> onHostChanged { get; set; }
        public Action<string[]> onPropertiesUpdated { get; set; }

        public string gameId => _room.Id;
        public string gameName { get => _room.GameName; set => SetProperty("gn", value); }
        public string platformName { get => _room.PlatformName; set => SetProperty("pn", value); }
        public byte gameType => _room.GameType;
        public byte crossplayRealm { get => _room.CrossplayRealm; set => SetProperty("cr", value); }
        public bool isInviteOnly { get => _room.IsInviteOnly; set => SetProperty("ivo", value); }
        public string psSessionID { get; set; }
        public string ApplicationVersion => _room.ApplicationVersion;
        public NetworkRegion region => _room.Region;

        public bool isVisible
        {
            get => _room.Visible;
            set { _room.Visible = value; _room.Changed(); }
        }

        public bool isOpen
        {
            get => _room.Open;
            set { _room.Open = value; _room.Changed(); }
        }

        public int maxPlayers
        {
            get => _room.Max;
            set { _room.Max = value; _room.Changed(); }
        }

        public INetworkClient client { get; }
        public INetworkServer server { get; }
        public int playerCount => _room.PlayerCount;
        public INetworkPlayer localPlayer => PlayerOf(this);
        public INetworkPlayer[] players => _room.Members.Select(PlayerOf).ToArray<INetworkPlayer>();
        public int masterClientId => _room.MasterClientId;
        public bool isConnected => InRoom;

        /// <summary>
        /// The players' "elo" property, where they set one, else the default rating.
        /// </summary>
        public int averageEloRating => (int)_room.Members.Select(member => member.PlayerProperties.TryGetValue("elo", out var elo) && elo is int rating ? rating : EloRating.Default).DefaultIfEmpty(EloRating.Default).Average();

        public Dictionary<string, object> properties => _room.Properties;

        public Async<AsyncNetworkResponse> SetProperty(string key, object value) => PhotonNetworkManager.SetProperty(properties, key, value, _room.Changed);

        public Async<AsyncNetworkResponse> RemoveProperty(string key) => PhotonNetworkManager.RemoveProperty(properties, key, _room.Changed);

        /// <summary>
        /// Leaves the game: the others hear of it, and this view raises onDisconnected.
        /// </summary>
        public Async<AsyncNetworkResponse> Leave()
        {
            if (!InRoom)
            {
                return PhotonNetworkManager.Fail(NetworkError.UnableToLeaveGame);
            }
            _room.Remove(this);
            _manager.Left(this);
            onDisconnected.SafeInvoke("LeftGame", $"Player {LocalId} left game {gameId}");
            return PhotonNetworkManager.Succeed();
        }

        /// <summary>
        /// The five newest entries, newest first.
        /// </summary>
        public void LogActivity(string activity)
        {
            _activityLog.Insert(0, activity);
            if (_activityLog.Count > 5)
            {
                _activityLog.RemoveAt(_activityLog.Count - 1);
            }
        }

        public string[] GetActivityLog() => _activityLog.ToArray();

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
            onDisconnected = null;
            onUpdated = null;
            onPlayerJoined = null;
            onPlayerLeft = null;
            onHostChanged = null;
            onPropertiesUpdated = null;
        }
    }

    /// <summary>
    /// Sends to the master client's server; simple messages go straight to their targets.
    /// </summary>
    internal class PhotonClient : INetworkClient
    {
        private readonly PhotonGame _game;
        private readonly PhotonRoom _room;
        private readonly PhotonNetworkManager _manager;
        private long _sentBytes;

        public PhotonClient(PhotonGame game, PhotonRoom room, PhotonNetworkManager manager)
        {
            _game = game;
            _room = room;
            _manager = manager;
        }

        public int localPlayerId => _game.LocalId;
        public bool isMasterClient => _room.MasterClientId == _game.LocalId;
        public Action<INetworkPlayer> OnHostSwitched { get; set; }
        public Action<NetworkMessage> onMessageReceived { get; set; }
        public Action<byte, object> onSimpleMessageReceived { get; set; }
        public bool ShouldCompressMessages => _manager.EnableCompression;
        /// <summary>
        /// The round-trip time is fixed at twice the cloud's set latency, with no jitter, whereas
        /// Photon measures it from acknowledgements, so there it varies from call to call.
        /// </summary>
        public int RoundTripTime => 2 * _room.Cloud.LatencyMilliseconds;
        public int TotalSentKiloBytes => (int)(_sentBytes / 1024);

        public Async<AsyncNetworkResponse> Send(NetworkMessage msg)
        {
            var master = _room.Member(_room.MasterClientId);
            if (!_game.InRoom || master == null)
            {
                return PhotonNetworkManager.Fail(NetworkError.UnknownGame);
            }
            // Only the data of messages sent through this method is counted, and nothing for
            // SendSimple, headers or acknowledgements, unlike Photon's traffic statistics, which
            // count every byte a peer sends.
            _sentBytes += msg.Data.Length;
            ((PhotonServer)master.server).Receive(_game.LocalId, PhotonCloud.Transmit(msg, _game.LocalId));
            return PhotonNetworkManager.Succeed();
        }

        /// <summary>
        /// Goes to the listed players, or to every player when targets is null.
        /// </summary>
        public void SendSimple(byte identifier, object data, int[] targets, bool reliable = false)
        {
            // The reliable flag is ignored: every target always gets the message during this call,
            // while Photon may drop unreliable events.
            if (!_game.InRoom) return;
            foreach (var member in _room.Members.Where(member => targets == null || targets.Contains(member.LocalId)).ToArray())
            {
                member.client.onSimpleMessageReceived.SafeInvoke(identifier, data);
            }
        }

        public void Dispose()
        {
            OnHostSwitched = null;
            onMessageReceived = null;
            onSimpleMessageReceived = null;
        }
    }

    /// <summary>
    /// Receives what the clients send while this peer is the master client, and sends to them.
    /// </summary>
    internal class PhotonServer : INetworkServer
    {
        private readonly PhotonGame _game;
        private readonly PhotonRoom _room;
        private readonly PhotonNetworkManager _manager;

        public PhotonServer(PhotonGame game, PhotonRoom room, PhotonNetworkManager manager)
        {
            _game = game;
            _room = room;
            _manager = manager;
        }

        public bool isActive => _game.InRoom && _room.MasterClientId == _game.LocalId;
        public int[] connectedPlayerIds => _game.InRoom ? _room.Members.Select(member => member.LocalId).ToArray() : Array.Empty<int>();
        public int masterClientId => _room.MasterClientId;
        public Action<int> onClientConnected { get; set; }
        public Action<int> onClientDisconnected { get; set; }
        public Action<int> onHostSwitched { get; set; }
        public Action<int, NetworkMessage> onMessageReceived { get; set; }
        public Action<int> onClientConnectedEarly { get; set; }
        public Action<int> onClientDisconnectedEarly { get; set; }
        /// <summary>
        /// Messages are handed on at once, so none wait to go out.
        /// </summary>
        public int QueuedMessagesGoingOut => 0;
        public bool ShouldCompressMessages => _manager.EnableCompression;

        public void Receive(int clientId, NetworkMessage msg) => onMessageReceived.SafeInvoke(clientId, msg);

        public Async<AsyncNetworkResponse> Send(int playerId, NetworkMessage msg)
        {
            var target = _room.Member(playerId);
            if (!_game.InRoom || target == null)
            {
                return PhotonNetworkManager.Fail(NetworkError.UnknownGame);
            }
            target.client.onMessageReceived.SafeInvoke(PhotonCloud.Transmit(msg, _game.LocalId));
            return PhotonNetworkManager.Succeed();
        }

        public Async<AsyncNetworkResponse> SendAll(NetworkMessage msg)
        {
            if (!_game.InRoom)
            {
                return PhotonNetworkManager.Fail(NetworkError.UnknownGame);
            }
            foreach (var member in _room.Members.ToArray())
            {
                member.client.onMessageReceived.SafeInvoke(PhotonCloud.Transmit(msg, _game.LocalId));
            }
            return PhotonNetworkManager.Succeed();
        }

        public void Dispose()
        {
            onClientConnected = null;
            onClientDisconnected = null;
            onHostSwitched = null;
            onMessageReceived = null;
            onClientConnectedEarly = null;
            onClientDisconnectedEarly = null;
        }
    }

    /// <summary>
    /// A player as one member (the viewer) sees it. Its properties are shared by every view.
    /// </summary>
    internal class PhotonPlayer : INetworkPlayer
    {
        private readonly PhotonGame _viewer;
        private readonly PhotonGame _member;
        private readonly PhotonRoom _room;

        public PhotonPlayer(PhotonGame viewer, PhotonGame member, PhotonRoom room)
        {
            _viewer = viewer;
            _member = member;
            _room = room;
        }

        public Action onUpdated { get; set; }
        public Action<string[]> onPropertiesUpdated { get; set; }
        public int id => _member.LocalId;
        public string userID => _member.UserId;
        public string name => _member.Nickname;
        public bool isLocal => _member == _viewer;
        public bool isServer => _member.LocalId == _room.MasterClientId;
        public bool isActive => _member.InRoom;
        public Dictionary<string, object> properties => _member.PlayerProperties;

        /// <summary>
        /// Every view of this player, the local one too, hears the change within this call; in
        /// Photon the update callbacks come only once the server sends the change back.
        /// </summary>
        public Async<AsyncNetworkResponse> SetProperty(string key, object value) => PhotonNetworkManager.SetProperty(properties, key, value, Changed);

        public Async<AsyncNetworkResponse> RemoveProperty(string key) => PhotonNetworkManager.RemoveProperty(properties, key, Changed);

        private void Changed(params string[] keys)
        {
            foreach (var view in _room.Members.Select(member => member.PlayerOf(_member)).ToArray())
            {
                view.onUpdated.SafeInvoke();
                view.onPropertiesUpdated.SafeInvoke(keys);
            }
        }

        public void Dispose()
        {
            onUpdated = null;
            onPropertiesUpdated = null;
        }
    }
}
