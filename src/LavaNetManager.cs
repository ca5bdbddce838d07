/*
 * Front end for creating, joining and leaving games, either local or online. Online calls pass
 * through to an optional network manager. When that manager returns a game, the private CreateGame
 * wraps it through the game factory and makes it currentGame. The call then completes at once for
 * a host after its team slots are filled, or for a client once both its player and team lists
 * report synced. currentGame is cleared when that game is disbanded or left.
 */
using System;
using Fennelia.Networking.Games;
using Fennelia.Networking.NoNet;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking
{
    internal class LavaNetManager : ILavaNetManager
    {
        private INetworkManager _networkManager;
        private GameFactory _gameFactory;

        [Inject]
        public LavaNetManager([InjectOptional] INetworkManager networkManager, GameFactory gameFactory)
        {
            _networkManager = networkManager;
            _gameFactory = gameFactory;
            
            if (_networkManager != null)
            {
                _networkManager.GamesListUpdated += HandleGameListUpdated;
            }
        }
        
        public IGame currentGame { get; private set; }
        
        /// <summary>
        /// A local game goes through the same CreateGame path as online games, flagged as not
        /// online.
        /// </summary>
        public Async<AsyncNetworkResponse<IGame>> CreateLocalGame(byte gameType)
        {
            NoNetGame noNetGame = new NoNetGame(gameType);
            return CreateGame(noNetGame, false);
        }
        
        public bool supportsOnline => _networkManager != null;
        
        /// <summary>
        /// Reads false instead of dereferencing when there is no network manager.
        /// </summary>
        public bool isConnected => _networkManager?.isConnected ?? false;
        public bool isInLobby => _networkManager.isInLobby;
        public string currentLobby => _networkManager.currentLobby;
        public NetworkRegion currentRegion => _networkManager.currentRegion;

        public Async<AsyncNetworkResponse> ConnectOnline(string userId, string nickname, NetworkRegion region, ConnectAuthenticationPayload authPayload)
        {
            return _networkManager.Connect(userId, nickname, region, authPayload);
        }

        public void AbortAnyConnectAttempt()
        {
            _networkManager.AbortAnyConnectAttempt();
        }

        /// <summary>
        /// Builds a fresh AsyncNetworkResponse from the reconnect result, keeping only success and
        /// error.
        /// </summary>
        public Async<AsyncNetworkResponse> ReconnectOnline()
        {
            Async<AsyncNetworkResponse> async = new Async<AsyncNetworkResponse>();

            _networkManager.Reconnect().Wait((response) =>
            {
                async.Complete(new AsyncNetworkResponse(response.success, response.error));
            });

            return async;
        }

        public Async DisconnectOnline()
        {
            return _networkManager.Disconnect();
        }

        public Async<AsyncNetworkResponse> JoinOnlineLobby(string name)
        {
            return _networkManager.JoinLobby(name);
        }

        public Async<AsyncNetworkResponse> LeaveOnlineLobby()
        {
            return _networkManager.LeaveLobby();
        }

        public Async<AsyncNetworkResponse<INetworkGameInfo[]>> ListGames(string filter = "")
        {
            return _networkManager.ListGames(filter);
        }
        
        public Action<INetworkGameInfo[]> GameListUpdated { get; set; }
        
        /// <summary>
        /// Relays the network manager's list updates to whoever set GameListUpdated.
        /// </summary>
        private void HandleGameListUpdated(INetworkGameInfo[] games)
        {
            GameListUpdated.SafeInvoke(games);
        }

        public Async<AsyncNetworkResponse<IGame>> CreateOnlineGame(CreateGameSettings settings)
        {
            Async<AsyncNetworkResponse<IGame>> async = new Async<AsyncNetworkResponse<IGame>>();
            
            _networkManager.CreateGame(settings).Wait(response =>
            {
                // Succeeds only when a game came back. A success without a game falls through to
                // the failure result and carries the manager's error.
                if (response.success && response.value != null)
                {
                    CreateGame(response.value, true).Wait(x =>
                    {
                        // The outer call completes only when CreateGame completes, so a joining
                        // client also waits for player and team sync.
                        async.Complete(new AsyncNetworkResponse<IGame>(true, x.value));
                    });
                    return;
                }
                
                async.Complete(new AsyncNetworkResponse<IGame>(false, null, response.error));
            });
            
            return async;
        }

        public Async<AsyncNetworkResponse<IGame>> JoinOnlineGame(string name)
        {
            Async<AsyncNetworkResponse<IGame>> async = new Async<AsyncNetworkResponse<IGame>>();
            
            _networkManager.JoinGame(name).Wait(response =>
            {
                // A game built with a different Application.version becomes a failure with a
                // version-mismatch error, even when the network join itself succeeded.
                if (response.value != null && Application.version != response.value.ApplicationVersion)
                {
                    response.success = false;
                    response.error = NetworkError.FailedToJoinBecauseOfApplicationVersionMismatch;
                }
                
                if (response.success && response.value != null)
                {
                    CreateGame(response.value, true).Wait(x =>
                    {
                        async.Complete(new AsyncNetworkResponse<IGame>(true, x.value));
                    });
                    return;
                }
                
                async.Complete(new AsyncNetworkResponse<IGame>(false, null, response.error));
            });

            return async;
        }

        public Async<AsyncNetworkResponse<IGame>> JoinOnlineRandomOrCreateGame(JoinRandomGameSettings joinSettings, CreateGameSettings createSettings)
        {
            Async<AsyncNetworkResponse<IGame>> async = new Async<AsyncNetworkResponse<IGame>>();
            
            // Unlike JoinOnlineGame, this path makes no Application.version check.
            _networkManager.JoinRandomOrCreateGame(joinSettings, createSettings).Wait(response =>
            {
                if (response.success && response.value != null)
                {
                    CreateGame(response.value, true).Wait(x =>
                    {
                        async.Complete(new AsyncNetworkResponse<IGame>(true, x.value));
                    });
                    return;
                }
                
                async.Complete(new AsyncNetworkResponse<IGame>(false, null, response.error));
            });

            return async;
        }

        public Async<AsyncNetworkResponse<IFriend[]>> FindOnlineFriends(string[] userIds)
        {
            return _networkManager.FindFriends(userIds);
        }

        public Async<AsyncNetworkResponse> LeaveOnlineGame()
        {
            Async<AsyncNetworkResponse> async = new Async<AsyncNetworkResponse>();
            
            _networkManager.LeaveGame().Wait(response =>
            {
                if (response.success)
                {
                    // On success the current game is detached as if it had been disbanded:
                    // currentGame is cleared and its handler unsubscribed.
                    if (currentGame != null) HandleGameDisbanded(currentGame);
                    async.Complete(new AsyncNetworkResponse(true));
                    return;
                }
                
                async.Complete(new AsyncNetworkResponse(false, response.error));
            });
            return async;
        }

        private Async<AsyncNetworkResponse<IGame>> CreateGame(INetworkGame game, bool isOnlineGame)
        {
            Async<AsyncNetworkResponse<IGame>> async = new Async<AsyncNetworkResponse<IGame>>();
            
            // The new game becomes currentGame at once, even for a client that is still waiting to
            // sync.
            currentGame = _gameFactory.Create(game, isOnlineGame);

            if (currentGame.isHosting)
            {
                // Only the host fills the server-side team list.
                AddTeams(currentGame);
            }

            // Subscribed so that disbanding this game clears currentGame.
            currentGame.onDisbanded += HandleGameDisbanded;
            
            if (currentGame.isHosting)
            {
                async.Complete(new AsyncNetworkResponse<IGame>(true, currentGame));
            }
            else
            {
                // A client game completes only once both players and teams have synced.
                bool playersSynced = false, teamsSynced = false;
                // Whichever of the two sync events fires second completes the Async, with
                // currentGame as its value.
                currentGame.client.Players.OnSynced += () =>
                {
                    playersSynced = true;
                    if (teamsSynced)
                    {
                        async.Complete(new AsyncNetworkResponse<IGame>(true, currentGame));
                    }
                };
                
                currentGame.client.Teams.OnSynced += () =>
                {
                    teamsSynced = true;
                    if (playersSynced)
                    {
                        async.Complete(new AsyncNetworkResponse<IGame>(true, currentGame));
                    }
                };
            }
            
            return async;
        }

        private static void AddTeams(IGame game)
        {
            // Adds MAX_TEAMS teams with empty names, so every team slot exists as soon as the host
            // starts.
            for (int i = 0; i < LavaNetConstants.MAX_TEAMS; i++)
            {
                game.server.Teams.Add("");
            }
        }
        
        private void HandleGameDisbanded(IGame game)
        {
            // currentGame is cleared only if this game is still current, so a stale game that
            // disbands later cannot wipe a newer one.
            if (game == currentGame)
            {
                currentGame = null;
            }
            
            // Unsubscribes in every case, so the handler runs at most once per game.
            game.onDisbanded -= HandleGameDisbanded;
        }

        /// <summary>
        /// Unsubscribes from the network manager and drops both references; currentGame is left
        /// unchanged.
        /// </summary>
        public void Dispose()
        {
            if (_networkManager != null)
            {
                _networkManager.GamesListUpdated -= HandleGameListUpdated;
            }

            _networkManager = null;
            _gameFactory = null;
        }
    }
}
