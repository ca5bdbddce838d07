/*
 * Wraps one network game session for the rest of the program. The constructor builds the property
 * wrapper and creates the client context. When this peer hosts an active server, it also creates
 * the server context, then forwards the network game's disconnect, host-change and join/leave
 * events to its own callbacks. Client and server are each resolved from a context made by their
 * factory, and CreateServer requires the client to exist first. Disband reverses all of this and
 * leaves the object inactive.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class Game : IGame
    {
        private IServer _server;
        private INetworkGame _networkGame;
        private ServerContextFactory _serverContextFactory;
        private ClientContextFactory _clientContextFactory;
        
        public Action<IServer> OnServerChanged { get; set; }
        public Action<INetworkPlayer> onPlayerLeft { get; set; }
        public Action<INetworkPlayer> onPlayerJoined { get; set; }
        public Action<IGame> onDisbanded { get; set; }
        /// <summary>
        /// Becomes false once Disband has nulled the network game, the only place that happens.
        /// </summary>
        public bool IsActive => _networkGame != null;
        public Action<string, string> onGameDisconnected { get; set; }
        public Action<INetworkPlayer> onHostChanged { get; set; }
        
        [Inject]
        public Game(INetworkGame networkGame, bool isOnlineGame, ServerContextFactory serverContextFactory, ClientContextFactory clientContextFactory)
        {
            _networkGame = networkGame;
            _serverContextFactory = serverContextFactory;
            _clientContextFactory = clientContextFactory;

            properties = new GameProperties(networkGame);

            isOnline = isOnlineGame;

            // The client must exist before CreateServer runs, because CreateServer throws when
            // client is null; if the network game has no client but an active server, construction
            // therefore throws.
            CreateClient();
        
            if (_networkGame.server != null && _networkGame.server.isActive)
            {
                CreateServer();
            }
            
            _networkGame.onDisconnected += HandleGameDisconnected;
            _networkGame.onHostChanged += HandleHostChanged;
            _networkGame.onPlayerJoined += HandlePlayerJoined;
            _networkGame.onPlayerLeft += HandlePlayerLeft;
        }
        
        public IServer server
        {
            get => _server;
            private set
            {
                _server = value;
                // Fires on every assignment, including the null written by DisposeServer.
                OnServerChanged?.Invoke(server);
            }
        }
        
        public IClient client { get; private set; }
        public IGameProperties properties { get; }
        /// <summary>
        /// Reads the live server state rather than whether a server context exists, so it can be
        /// true before CreateServer or after DisposeServer; a missing server counts as not hosting.
        /// </summary>
        public bool isHosting => _networkGame.server?.isActive ?? false;
        public bool isOnline { get; }
        public NetworkRegion region => _networkGame.region;
        public string gameCode => _networkGame.gameId;
        public string[] GetNetworkActivityLog()
        {
            return _networkGame.GetActivityLog();
        }
        
        private void CreateClient()
        {
            if (_networkGame.client != null)
            {
                // Skipped when the network game has no client, leaving client null.
                client = _clientContextFactory.Create(this, _networkGame.client).GetInstance<IClient>();
            }
        }
        
        public void CreateServer()
        {
            if (client == null)
            {
                throw new InvalidOperationException($"There's no client created! Client must be created before attempting to create a server!");
            }
            if (_networkGame.server != null && _networkGame.server.isActive)
            {
                server = _serverContextFactory.Create(this, _networkGame.server).GetInstance<IServer>();
            }
            else
            {
                throw new InvalidOperationException($"Cannot create server! You are not the host!");
            }
        }
        
        public void DisposeServer()
        {
            server?.Dispose();
            server = null;
        }
        
        private void HandleGameDisconnected(string cause, string debugMessage)
        {
            ActionExtensions.SafeInvoke(onGameDisconnected, cause, debugMessage);
        }
        
        private void HandleHostChanged(INetworkPlayer player)
        {
            ActionExtensions.SafeInvoke(onHostChanged, player);
        }
        
        /// <summary>
        /// Leave runs before Dispose; onDisbanded fires after teardown, while IsActive is already
        /// false.
        /// </summary>
        public void Disband()
        {
            if (_networkGame != null)
            {
                // Unsubscribing before Leave means an onDisconnected raised by Leave does not
                // reach onGameDisconnected.
                _networkGame.onDisconnected -= HandleGameDisconnected;
                _networkGame.onHostChanged -= HandleHostChanged;
                _networkGame.onPlayerLeft -= HandlePlayerLeft;
                _networkGame.onPlayerJoined -= HandlePlayerJoined;
            }
            
            DisposeServer();
            client?.Dispose();
            
            _networkGame?.Leave();
            _networkGame?.Dispose();
            _networkGame = null;
            
            ActionExtensions.SafeInvoke(onDisbanded, this);
            onDisbanded = null;
            onGameDisconnected = null;
            onHostChanged = null;
        }
        
        private void HandlePlayerLeft(INetworkPlayer networkPlayer)
        {
            ActionExtensions.SafeInvoke(onPlayerLeft, networkPlayer);
        }
        
        private void HandlePlayerJoined(INetworkPlayer networkPlayer)
        {
            ActionExtensions.SafeInvoke(onPlayerJoined, networkPlayer);
        }
        
        public INetworkPlayer GetNetworkPlayer(int clientID)
        {
            // Searches players by id and, when none matches, returns the local player instead of
            // null; for example an unknown clientID of 7 yields localPlayer.
            foreach (var player in _networkGame.players)
            {
                if (player.id == clientID)
                {
                    return player;
                }
            }
            return _networkGame.localPlayer;
        }
        
        public IEnumerable<INetworkPlayer> AllPlayers => _networkGame.players;
    }
}
