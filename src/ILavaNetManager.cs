/*
 * Top-level networking entry point. It creates local games, connects online with an authentication
 * payload, joins lobbies, lists, creates and joins games, and finds friends. Most operations
 * return an Async handle that resolves to a network response, some carrying the resulting game,
 * game list or friend list.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    public interface ILavaNetManager : IDisposable
    {
        public IGame currentGame { get; }
        /// <summary>
        /// Local games take only a game type byte, with no connection settings.
        /// </summary>
        public Async<AsyncNetworkResponse<IGame>> CreateLocalGame(byte gameType);

        public bool supportsOnline { get; }
        public bool isConnected { get; }
        public bool isInLobby { get; }
        public string currentLobby { get; }
        public NetworkRegion currentRegion { get; }

        public Async<AsyncNetworkResponse> ConnectOnline(string userId, string nickname, NetworkRegion region, ConnectAuthenticationPayload authPayload);
        public void AbortAnyConnectAttempt();
        public Async<AsyncNetworkResponse> ReconnectOnline();
        public Async DisconnectOnline();
        public Async<AsyncNetworkResponse> JoinOnlineLobby(string name);
        public Async<AsyncNetworkResponse> LeaveOnlineLobby();
        public Async<AsyncNetworkResponse<INetworkGameInfo[]>> ListGames(string filter = "");
        public Action<INetworkGameInfo[]> GameListUpdated { get; set; }
        public Async<AsyncNetworkResponse<IGame>> CreateOnlineGame(CreateGameSettings settings);
        public Async<AsyncNetworkResponse<IGame>> JoinOnlineGame(string name);
        /// <summary>
        /// Takes settings both for joining a random game and for creating one, so one call covers
        /// either outcome.
        /// </summary>
        public Async<AsyncNetworkResponse<IGame>> JoinOnlineRandomOrCreateGame(JoinRandomGameSettings joinSettings, CreateGameSettings createSettings);
        public Async<AsyncNetworkResponse<IFriend[]>> FindOnlineFriends(string[] userIds);
        public Async<AsyncNetworkResponse> LeaveOnlineGame();
    }
}
