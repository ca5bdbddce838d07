/*
 * Presents a network game's settings and custom key/value properties as a game-level object. Most
 * settings pass straight through to the network game. Custom properties are read with Get, while
 * writes and removals go through the network game, whose Async result is adapted to an
 * AsyncResponse. When the network game reports changed keys, callbacks registered for those keys
 * run, followed by OnUpdated. Dispose unsubscribes from the network game and clears every
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Zenject;

namespace Fennelia.Networking.Games
{
    public class GameProperties : IGameProperties
    {
        private readonly INetworkGame _networkGame;
        /// <summary>
        /// Keyed by property key; each list holds the callbacks for that key, with no duplicates
        /// because RegisterForUpdates checks before adding.
        /// </summary>
        private readonly Dictionary<object, List<Action>> _callbacks;
        
        public Action OnUpdated { get; set; }

        public bool isVisible
        {
            get => _networkGame.isVisible;
            set => _networkGame.isVisible = value;
        }
        
        public bool isInviteOnly
        {
            get => _networkGame.isInviteOnly;
            set => _networkGame.isInviteOnly = value;
        }
        
        public bool isOpen
        {
            get => _networkGame.isOpen;
            set => _networkGame.isOpen = value;
        }

        public int maxPlayers
        {
            get => _networkGame.maxPlayers;
            set => _networkGame.maxPlayers = value;
        }

        public int playerCount => _networkGame.playerCount;
        public int averageEloRating => _networkGame.averageEloRating;
        public string gameId => _networkGame.gameId;

        public string gameName
        {
            get => _networkGame.gameName;
            set => _networkGame.gameName = value;
        }

        public string platformName
        {
            get => _networkGame.platformName;
            set => _networkGame.platformName = value;
        }

        public byte gameType
        {
            get => _networkGame.gameType;
        }

        public byte crossplayRealm
        {
            get => _networkGame.crossplayRealm;
            set => _networkGame.crossplayRealm = value;
        }
        
        public string psSessionID
        {
            get => _networkGame.psSessionID;
            set => _networkGame.psSessionID = value;
        }
        
        // Constructor
        
        public GameProperties(INetworkGame networkGame)
        {
            _networkGame = networkGame;
            _callbacks = new Dictionary<object, List<Action>>();
            // Null is tolerated here and in Dispose only; the other members dereference the
            // network game directly.
            if (_networkGame != null)
            {
                _networkGame.onPropertiesUpdated += HandleGamePropertyUpdates;
            }
        }
        
        private void HandleGamePropertyUpdates(Object[] changedKeys)
        {
            foreach (object key in changedKeys)
            {
                // ToArray copies the list first so a callback that registers or unregisters during
                // the loop does not break the iteration. GetCallbackList also creates an empty
                // entry for a changed key nobody registered.
                foreach (Action callback in GetCallbackList(key).ToArray())
                {
                    callback?.Invoke();
                }
            }
            ActionExtensions.SafeInvoke(OnUpdated);
        }
        
        public void RegisterForUpdates(string key, Action callback)
        {
            List<Action> callbackList = GetCallbackList(key);
            // Registering the same delegate twice for one key keeps a single entry, so it fires
            // once per change.
            if (!callbackList.Contains(callback))
            {
                callbackList.Add(callback);
            }
        }
        
        public void UnregisterForUpdates(Action callback)
        {
            // Removes the callback from every key it was registered under; only the lists change,
            // not the dictionary, so iterating the dictionary meanwhile is allowed.
            foreach (KeyValuePair<object, List<Action>> pair in _callbacks.Where(pair => pair.Value.Contains(callback)))
            {
                pair.Value.Remove(callback);
            }
        }
        
        private List<Action> GetCallbackList(object key)
        {
            if (!_callbacks.ContainsKey(key))
            {
                _callbacks.Add(key, new List<Action>());
            }
            return _callbacks[key];
        }
        
        public T Get<T>(string key)
        {
            // Returns default(T) both when the key is absent and when the stored value is not a T;
            // a boxed int asked for as long yields 0, since the is-pattern does not convert
            // numeric types.
            if (_networkGame.properties.TryGetValue(key, out var objValue))
            {
                if (objValue is T value)
                {
                    return value;
                }
            }
            return default(T);
        }
        
        public Async<AsyncResponse> Set(string key, object value)
        {
            // The result completes when the network call's Wait callback runs, carrying its
            // success flag and the error rendered as text.
            var result = new Async<AsyncResponse>();
            _networkGame
                .SetProperty(key, value)
                .Wait(response => 
                {
                    result.Complete(new AsyncResponse(response.success, response.error.ToString()));
                });
            return result;
        }
        
        public Async<AsyncResponse> Remove(string key)
        {
            var result = new Async<AsyncResponse>();
            _networkGame
                .RemoveProperty(key)
                .Wait(response => 
                {
                    result.Complete(new AsyncResponse(response.success, response.error.ToString()));
                });
            return result;
        }
        
        public void Dispose()
        {
            if (_networkGame != null)
            {
                _networkGame.onPropertiesUpdated -= HandleGamePropertyUpdates;
            }
            foreach (KeyValuePair<object, List<Action>> pair in _callbacks)
            {
                pair.Value.Clear();
            }
            _callbacks.Clear();
        }
    }
}
