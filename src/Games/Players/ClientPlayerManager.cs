/*
 * Keeps a client-side view of the players in a networked game and announces changes through its
 * action properties. Initialize subscribes to the network client and Dispose unsubscribes and
 * clears every listener, so the two are meant as a pair. Messages tagged with the player-manager
 * identifier are parsed as PlayerMessage and routed by identifier: Sync overwrites the shared
 * PlayerContainer, Setup completes the pending Setup request, and Connected or Disconnected only
 * raise events. All, Get, Count and LocalPlayer read the container, so they reflect the latest
 * Sync.
 */
using System;
using System.Linq;
using System.Text;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Games.Players
{
    [Serializable]
    internal class ClientPlayerManager : IClientPlayerManager, IInitializable, IDisposable
    {        
        private INetworkClient _client;
        private IJsonSerializer _serializer;

        [SerializeField]
        internal PlayerContainer _container = new PlayerContainer();

        /// <summary>
        /// Pending setup request; it is non-null from a Setup call until the Setup reply arrives,
        /// which lets repeated Setup calls share one result.
        /// </summary>
        private Async<ResponseCodes> _setupAsync;

        public Action OnSynced { get; set; }
        public Action OnChanged { get; set; }
        public Action<IPlayer> OnPlayerConnected { get; set; }
        public Action<IPlayer> OnPlayerDisconnected { get; set; }
        public Action<IPlayer> OnHostSwitched { get; set; }
        
        [Inject]
        public ClientPlayerManager(
            INetworkClient client,
            IJsonSerializer serializer
        )
        {
            _client = client;
            _serializer = serializer;
        }
        
        public void Initialize()
        {
            _client.onMessageReceived += HandleMessageReceived;
            _client.OnHostSwitched += HandleHostSwitched;
        }
        
        public void Dispose()
        {
            _client.onMessageReceived -= HandleMessageReceived;
            _client.OnHostSwitched -= HandleHostSwitched;
            OnSynced = null;
            OnChanged = null;
            OnPlayerConnected = null;
            OnPlayerDisconnected = null;
            OnHostSwitched = null;
        }

        private void HandleHostSwitched(INetworkPlayer player)
        {
            // Maps the network player to the synced Player by client id; if that id is not in the
            // container yet, the handler receives null.
            OnHostSwitched.SafeInvoke(_container.Players.FirstOrDefault(x => x.ClientID == player.id));
        }

        private void HandleMessageReceived(NetworkMessage msg)
        {
            // Other managers' messages arrive on the same client event, so anything not tagged
            // player-manager is dropped before parsing.
            if (msg.Identifier != PlayerMessage.NetworkIdentifier)
            {
                return;
            }

            var playerMessage = _serializer.FromJson<PlayerMessage>(msg.DataString);
            
            switch (playerMessage.Identifier)
            {
                case PlayerMessage.Identifiers.Sync:
                    HandleSync(playerMessage);
                    break;
                case PlayerMessage.Identifiers.Setup:
                    HandleSetup(playerMessage);
                    break;
                case PlayerMessage.Identifiers.Connected:
                    HandlePlayerConnected(playerMessage);
                    break;
                case PlayerMessage.Identifiers.Disconnected:
                    HandlePlayerDisconnected(playerMessage);
                    break;
                default:
                    // An identifier outside the four known values throws here, inside the client's
                    // message callback.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleSync(PlayerMessage msg)
        {
            // Fills the existing container in place rather than replacing it, and OnChanged fires
            // before OnSynced.
            _serializer.FromJsonOverwrite(msg.Data, _container);
            OnChanged?.Invoke();
            OnSynced?.Invoke();
        }
        
        public Async<ResponseCodes> Setup(string name, int addons)
        {
            // A call made while a request is pending sends nothing and returns the same Async, so
            // its name and addons are ignored.
            if (_setupAsync != null)
            {
                return _setupAsync;
            }
            
            var setupAsync = _setupAsync = new Async<ResponseCodes>();            
            var data = new PlayerSetupData { name = name, addons = addons };
            var message = _serializer.ToJson(data);
            Send(new PlayerMessage(PlayerMessage.Identifiers.Setup, message));
            return setupAsync;
        }
        
        private void HandleSetup(PlayerMessage msg)
        {
            _setupAsync.Complete(msg.Code);
            // Cleared after completion so the next Setup call sends a fresh request.
            _setupAsync = null;
        }
        
        private void HandlePlayerConnected(PlayerMessage msg)
        {
            var data = _serializer.FromJson<Player>(msg.Data);
            // Events about the local client are suppressed, and the container is not changed here;
            // it only changes on Sync.
            if (data.ClientID != _client.localPlayerId)
            {
                OnPlayerConnected.SafeInvoke(data);
            }
        }
        
        private void HandlePlayerDisconnected(PlayerMessage msg)
        {
            var data = _serializer.FromJson<Player>(msg.Data);
            if (data.ClientID != _client.localPlayerId)
            {
                OnPlayerDisconnected.SafeInvoke(data);
            }
        }
        
        public IPlayer[] All
        {
            get
            {
                // Builds a new array on each call, so callers can keep or change it without
                // affecting the container.
                return _container.Players.ToArray();
            }
        }

        public IPlayer Get(int clientID)
        {
            return _container.Get(clientID);
        }
        
        public int Count => _container.Players.Count;
        /// <summary>
        /// Null until a Sync includes the local client id, because PlayerContainer.Get returns null
        /// on a miss.
        /// </summary>
        public IPlayer LocalPlayer => Get(_client.localPlayerId);
               
        private void Send(PlayerMessage message)
        {
            var json = _serializer.ToJson(message);
            // The label is the identifier's name, e.g. "PlayerMessage.Setup". The payload is the
            // UTF-8 bytes of the whole PlayerMessage JSON, and compression follows the client's
            // setting.
            var networkMessage = new NetworkMessage(
                PlayerMessage.NetworkIdentifier,
                $"PlayerMessage.{message.Identifier.ToString()}",
                Encoding.UTF8.GetBytes(json),
                _client.ShouldCompressMessages);
            _client.Send(networkMessage);
        }
    }
}
