// Stand-in for the game's Photon network layer: one peer's INetworkManager on the in-memory
// PhotonCloud. A connect attempt, and the news of a player joining a game, are served on the
// peer's next tick, as a real connection is by its service loop; everything else happens at once.
// There is no sign-in: the auth payload is not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Zenject;

namespace Fennelia.Networking.Photon
{
    public class PhotonNetworkManager : INetworkManager, ITickable
    {
        private readonly PhotonCloud _cloud;
        private readonly List<Action> _pending = new List<Action>();
        private readonly List<string> _recentErrors = new List<string>();
        private Async<AsyncNetworkResponse> _connectAttempt;
        private NetworkRegion _region;
        private PhotonGame _game;

        /// <summary>
        /// Ticked by the peer's kernel, like every tickable of the game.
        /// </summary>
        [Inject]
        public PhotonNetworkManager(PhotonCloud cloud, TickableManager tickableManager, [Inject(Id = "enableCompression")] bool enableCompression)
        {
            _cloud = cloud;
            EnableCompression = enableCompression;
            tickableManager.Add(this);
        }

        internal bool EnableCompression { get; }
        internal string UserId { get; private set; }
        internal string Nickname { get; private set; }

        public Action<string> onLog { get; set; }
        public Action<string> onDisconnected { get; set; }
        public bool enableVerboseLogging { get; set; }
        public bool isConnected { get; private set; }
        public bool isInLobby => currentLobby != null;
        public string currentLobby { get; private set; }
        public NetworkRegion currentRegion { get; private set; }
        public Action<INetworkGameInfo[]> GamesListUpdated { get; set; }
        public string[] recentErrors => _recentErrors.ToArray();

        private IEnumerable<PhotonRoom> RegionRooms => _cloud.Rooms.Where(room => room.Region == currentRegion);
        /// <summary>
        /// These counts are read live from the cloud, whereas Photon's player and game counts come
        /// from app statistics that the master server sends only from time to time.
        /// </summary>
        public int activePlayerCount => RegionRooms.Sum(room => room.PlayerCount);
        public int inactivePlayerCount => _cloud.Peers.Count(peer => peer.currentRegion == currentRegion && peer._game == null);
        public int activeGameCount => RegionRooms.Count();

        public void Tick()
        {
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var action in pending)
            {
                action();
            }
        }

        internal static Async<AsyncNetworkResponse> Succeed() => Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(true));

        internal static Async<AsyncNetworkResponse> Fail(NetworkError error) => Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(false, error));

        /// <summary>
        /// Game and player properties: a change is told to everyone who sees them; removing a
        /// missing key fails.
        /// </summary>
        internal static Async<AsyncNetworkResponse> SetProperty(Dictionary<string, object> properties, string key, object value, Action<string[]> changed)
        {
            // A null value is kept as a key holding null, whereas a Photon custom property update
            // deletes any key that is set to null.
            properties[key] = value;
            changed(new[] { key });
            return Succeed();
        }

        internal static Async<AsyncNetworkResponse> RemoveProperty(Dictionary<string, object> properties, string key, Action<string[]> changed)
        {
            if (!properties.Remove(key)) return Fail(NetworkError.InvalidOperation);
            changed(new[] { key });
            return Succeed();
        }

        private Async<AsyncNetworkResponse<T>> Result<T>(T value, NetworkError error = NetworkError.Succcess)
        {
            Record(error);
            return Async<AsyncNetworkResponse<T>>.MakePrecompleted(new AsyncNetworkResponse<T>(error == NetworkError.Succcess, value, error));
        }

        private Async<AsyncNetworkResponse> Result(NetworkError error = NetworkError.Succcess)
        {
            Record(error);
            return error == NetworkError.Succcess ? Succeed() : Fail(error);
        }

        /// <summary>
        /// Keeps the five newest errors, newest first.
        /// </summary>
        private void Record(NetworkError error)
        {
            if (error == NetworkError.Succcess) return;
            Log($"Failed: {error}");
            _recentErrors.Insert(0, error.ToString());
            if (_recentErrors.Count > 5) _recentErrors.RemoveAt(5);
        }

        private void Log(string message)
        {
            if (enableVerboseLogging) onLog.SafeInvoke($"Photon ({UserId}): {message}");
        }

        // Connection
        public Async<AsyncNetworkResponse> Connect(string userId, string nickname, NetworkRegion region, ConnectAuthenticationPayload authPayload)
        {
            if (isConnected) return Result(NetworkError.AlreadyConnected);
            if (_connectAttempt != null) return Result(NetworkError.OperationAlreadyInProgress);

            UserId = userId;
            Nickname = nickname;
            _region = region;
            return Attempt();
        }

        /// <summary>
        /// The attempt connects on the next tick, unless it was aborted by then.
        /// </summary>
        private Async<AsyncNetworkResponse> Attempt()
        {
            var attempt = _connectAttempt = new Async<AsyncNetworkResponse>();
            _pending.Add(() =>
            {
                if (_connectAttempt != attempt) return;
                _connectAttempt = null;
                isConnected = true;
                currentRegion = _region;
                _cloud.Peers.Add(this);
                Log($"Connected to {currentRegion}");
                attempt.Complete(new AsyncNetworkResponse(true));
            });
            return attempt;
        }

        public void AbortAnyConnectAttempt()
        {
            var attempt = _connectAttempt;
            _connectAttempt = null;
            attempt?.Complete(new AsyncNetworkResponse(false, NetworkError.NotConnected));
        }

        /// <summary>
        /// Connects again as the last user, to the last region. No game is rejoined.
        /// </summary>
        public Async<AsyncNetworkResponse<INetworkGame>> Reconnect()
        {
            if (isConnected || _connectAttempt != null) return Result<INetworkGame>(null, NetworkError.AlreadyConnected);
            if (UserId == null) return Result<INetworkGame>(null, NetworkError.NotConnected);

            var async = new Async<AsyncNetworkResponse<INetworkGame>>();
            Attempt().Wait(response => async.Complete(new AsyncNetworkResponse<INetworkGame>(response.success, null, response.error)));
            return async;
        }

        /// <summary>
        /// Leaves the game and the lobby first.
        /// </summary>
        public Async Disconnect()
        {
            _game?.Leave();
            currentLobby = null;
            if (isConnected)
            {
                isConnected = false;
                _cloud.Peers.Remove(this);
                onDisconnected.SafeInvoke("DisconnectByClientLogic");
            }
            return Async.MakePrecompleted();
        }

        // Lobbies
        public Async<AsyncNetworkResponse> JoinLobby(string name)
        {
            if (!isConnected) return Result(NetworkError.NotConnected);
            currentLobby = name;
            return Result();
        }

        public Async<AsyncNetworkResponse> LeaveLobby()
        {
            if (!isInLobby) return Result(NetworkError.InvalidOperation);
            currentLobby = null;
            return Result();
        }

        internal IEnumerable<PhotonRoom> Listed(string lobby) => RegionRooms.Where(room => room.Lobby == lobby && room.Visible);

        /// <summary>
        /// The visible games of the current lobby (the default one outside a lobby) whose name
        /// holds the filter.
        /// </summary>
        public Async<AsyncNetworkResponse<INetworkGameInfo[]>> ListGames(string filter = "")
        {
            if (!isConnected) return Result<INetworkGameInfo[]>(null, NetworkError.NotConnected);
            return Result<INetworkGameInfo[]>(Listed(currentLobby ?? "")
                .Where(room => string.IsNullOrEmpty(filter) || (room.GameName ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase)).ToArray());
        }

        // Games
        private NetworkError CanEnter()
        {
            if (!isConnected) return NetworkError.NotConnected;
            return _game != null ? NetworkError.InvalidOperation : NetworkError.Succcess;
        }

        /// <summary>
        /// The game is listed in the settings' lobby, else the current one, else the default one.
        /// The creator is its master client.
        /// </summary>
        public Async<AsyncNetworkResponse<INetworkGame>> CreateGame(CreateGameSettings settings)
        {
            var error = CanEnter();
            if (error != NetworkError.Succcess) return Result<INetworkGame>(null, error);

            var room = new PhotonRoom(_cloud, currentRegion, settings.UniqueLobbyId ?? currentLobby ?? "", settings);
            _cloud.Rooms.Add(room);
            var game = Enter(room);
            room.MasterClientId = game.LocalId;
            room.Changed();
            return Result<INetworkGame>(game);
        }

        public Async<AsyncNetworkResponse<INetworkGame>> JoinGame(string name)
        {
            var error = CanEnter();
            var room = RegionRooms.FirstOrDefault(candidate => candidate.Id == name);
            if (error == NetworkError.Succcess)
            {
                error = room == null ? NetworkError.GameDoesNotExist
                    : !room.Open ? NetworkError.GameIsClosed
                    : room.PlayerCount >= room.Max ? NetworkError.GameIsFull
                    : NetworkError.Succcess;
            }
            return error == NetworkError.Succcess ? Join(room) : Result<INetworkGame>(null, error);
        }

        /// <summary>
        /// Joins an open, visible game of that lobby that holds every expected property, else
        /// creates one.
        /// </summary>
        public Async<AsyncNetworkResponse<INetworkGame>> JoinRandomOrCreateGame(JoinRandomGameSettings joinSettings, CreateGameSettings createSettings)
        {
            var error = CanEnter();
            if (error != NetworkError.Succcess) return Result<INetworkGame>(null, error);

            var room = Listed(joinSettings.UniqueLobbyId ?? currentLobby ?? "").FirstOrDefault(candidate => candidate.Open && candidate.PlayerCount < candidate.Max
                && joinSettings.ExpectedCustomProperties.All(expected => candidate.Properties.TryGetValue(expected.Key, out var value) && Equals(value, expected.Value)));
            return room != null ? Join(room) : CreateGame(createSettings);
        }

        /// <summary>
        /// The others hear of the joiner on its next tick, once its game has been set up.
        /// </summary>
        private Async<AsyncNetworkResponse<INetworkGame>> Join(PhotonRoom room)
        {
            var game = Enter(room);
            _pending.Add(() =>
            {
                if (game.InRoom) room.Announce(game);
            });
            return Result<INetworkGame>(game);
        }

        private PhotonGame Enter(PhotonRoom room)
        {
            if (!room.ActorIds.TryGetValue(UserId, out var actorId))
            {
                // A user who comes back always gets its old actor id, whereas Photon hands out a
                // new actor number on each join and keeps the old one only for a rejoin within the
                // room's player time-to-live.
                room.ActorIds.Add(UserId, actorId = room.ActorIds.Count + 1);
            }
            // currentLobby is left as it was, so the peer still counts as in a lobby and keeps
            // getting game lists while in a game; a Photon client in a room is in no lobby.
            _game = new PhotonGame(this, room, actorId);
            room.Members.Add(_game);
            Log($"Entered game {room.Id} as player {actorId}");
            return _game;
        }

        internal void Left(PhotonGame game)
        {
            if (_game == game) _game = null;
        }

        public Async<AsyncNetworkResponse> LeaveGame()
        {
            return _game?.Leave() ?? Result(NetworkError.UnableToLeaveGame);
        }

        public Async<AsyncNetworkResponse<IFriend[]>> FindFriends(string[] userIds)
        {
            if (!isConnected) return Result<IFriend[]>(null, NetworkError.NotConnected);
            // This answers even while the peer is in a game, whereas Photon's FindFriends works
            // only on the master server, not from inside a room.
            return Result<IFriend[]>(userIds.Select(userId =>
            {
                var peer = _cloud.Peers.FirstOrDefault(candidate => candidate.UserId == userId);
                return new PhotonFriend(userId, peer != null, peer?._game?.gameId);
            }).ToArray<IFriend>());
        }

        /// <summary>
        /// The in-memory network has no transport, so there is no protocol to switch.
        /// </summary>
        public void SwitchProtocol(ProtocolSettings settings)
        {
        }

        public void Dispose()
        {
            Disconnect();
        }

        private class PhotonFriend : IFriend
        {
            public PhotonFriend(string userId, bool isOnline, string game)
            {
                this.userId = userId;
                this.isOnline = isOnline;
                this.game = game;
            }

            public string userId { get; }
            public bool isOnline { get; }
            public string game { get; }
        }
    }
}
