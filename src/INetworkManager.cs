/*
 * Connection manager: connects with a user ID, nickname, region and authentication payload,
 * manages lobbies and games, and finds friends. Its operations return Async handles that resolve
 * to network responses, and game operations carry the resulting network game. It also counts
 * active and inactive players and active games, keeps recent errors, and raises log and disconnect
 * callbacks.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    public interface INetworkManager : IDisposable
    {
        public Action<string> onLog { get; set; }
        public Action<string> onDisconnected { get; set; }
        /// <summary>
        /// Verbose logging can be toggled at runtime through this settable flag.
        /// </summary>
        public bool enableVerboseLogging { get; set; }
        public bool isConnected { get; }
        public bool isInLobby { get; }
        public string currentLobby { get; }
        NetworkRegion currentRegion { get; }
        public int activePlayerCount { get; }
        public int inactivePlayerCount { get; }
        public int activeGameCount { get; }

        public Async<AsyncNetworkResponse> Connect(string userId, string nickname, NetworkRegion region, ConnectAuthenticationPayload authPayload);
        /// <summary>
        /// Reconnecting resolves to the network game rather than a plain response.
        /// </summary>
        public Async<AsyncNetworkResponse<INetworkGame>> Reconnect();
        public Async Disconnect();
        public Async<AsyncNetworkResponse> JoinLobby(string name);
        public Async<AsyncNetworkResponse> LeaveLobby();
        public Async<AsyncNetworkResponse<INetworkGameInfo[]>> ListGames(string filter = "");
        public Action<INetworkGameInfo[]> GamesListUpdated { get; set; }
        public Async<AsyncNetworkResponse<INetworkGame>> CreateGame(CreateGameSettings settings);
        public Async<AsyncNetworkResponse<INetworkGame>> JoinGame(string name);
        public Async<AsyncNetworkResponse<INetworkGame>> JoinRandomOrCreateGame(JoinRandomGameSettings joinSettings, CreateGameSettings createSettings);
        public Async<AsyncNetworkResponse> LeaveGame();
        public void AbortAnyConnectAttempt();
        public Async<AsyncNetworkResponse<IFriend[]>> FindFriends(string[] userIds);
        public string[] recentErrors { get; }
        public void SwitchProtocol(ProtocolSettings settings);
    }
}
