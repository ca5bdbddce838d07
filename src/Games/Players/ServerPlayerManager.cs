/*
 * Keeps the server's roster of players, keyed by network client ID, and mirrors it to all clients.
 * Network events add or drop a Player, and each roster change raises OnChanged and broadcasts the
 * whole roster as a Sync message. A client counts as connected only after it sends a Setup message
 * with its name and addons; the server then replies with Success and broadcasts Connected.
 * Initialize subscribes to the server's events, and Dispose unsubscribes them and clears the
 * public callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Games.Players
{
	[Serializable]
	internal class ServerPlayerManager : IServerPlayerManager, IInitializable, IDisposable
	{
		public Action OnChanged { get; set; }
		public Action<IPlayer> OnPlayerConnected { get; set; }
		public Action<IPlayer> OnPlayerDisconnected { get; set; }
		public Action<IPlayer> OnHostSwitched { get; set; }
		[SerializeField] internal PlayerContainer _container = new PlayerContainer();

		private INetworkServer _server;
		private IJsonSerializer _serializer;
		private List<int> _connectingClients = new List<int>();

		[Inject]
		public ServerPlayerManager(INetworkServer server, IJsonSerializer serializer)
		{
			_server = server;
			_serializer = serializer;
		}

		public void Initialize()
		{
			// Events
			_server.onClientConnectedEarly += HandleClientConnected;
			_server.onClientDisconnectedEarly += HandleClientDisconnected;
			_server.onMessageReceived += HandleMessageReceived;
			_server.onHostSwitched += HandleHostSwitched;

			// Call connected to any events that might exist
			foreach (var clientID in _server.connectedPlayerIds.Where(x => _container.Players.FirstOrDefault(y => y.ClientID == x) == null))
			{
				HandleClientConnected(clientID);
			}
		}

		public void Dispose()
		{
			// Events
			_server.onClientConnectedEarly -= HandleClientConnected;
			_server.onClientDisconnectedEarly -= HandleClientDisconnected;
			_server.onMessageReceived -= HandleMessageReceived;
			_server.onHostSwitched -= HandleHostSwitched;

			// Empty Triggers
			OnChanged = null;
			OnPlayerConnected = null;
			OnPlayerDisconnected = null;
			OnHostSwitched = null;
		}

		private void HandleHostSwitched(int clientId)
		{
			var player = _container.Get(clientId);
			Debug.Log($"(SERVER) OnHostSwitched {player} ({player != null})");
			OnHostSwitched.SafeInvoke(player);
		}

		private void HandleClientConnected(int clientID)
		{
			if (!_server.isActive) return;

			var player = new Player(clientID);
			_container.Players.Add(player);

			// Insert a delayed connection on this player
			_connectingClients.Add(clientID);

			SignalChange();
		}

		private void HandleClientDisconnected(int clientID)
		{
			if (!_server.isActive) return;
			// The ID is removed from the pending list first, so a client that leaves before
			// sending Setup never gets a Connected broadcast.
			_connectingClients.Remove(clientID);
			var player = _container.Get(clientID);

			if (player != null)
			{
				_container.Players.Remove(player);
			}
			else
			{
				// This might be the host
				player = new Player(clientID) { Name = "HOST" };
			}

			SignalChange();
			// Disconnected is broadcast even for an ID that is not in the roster, using the
			// placeholder player named HOST.
			SignalPlayerDisconnected(player);
		}

		private void HandleMessageReceived(int clientID, NetworkMessage msg)
		{
			if (!_server.isActive) return;

			if (msg.Identifier == PlayerMessage.NetworkIdentifier)
			{
				var message = _serializer.FromJson<PlayerMessage>(msg.DataString);

				// Only Setup is handled; any other PlayerMessage identifier is ignored.
				switch (message.Identifier)
				{
					// Setup is sent from client after connection has been authorized
					case PlayerMessage.Identifiers.Setup:
					{
						// A Setup message from a client that is not in the roster is ignored and
						// gets no reply.
						var player = _container.Get(clientID);

						if (player != null)
						{
							// Setup data
							var data = _serializer.FromJson<PlayerSetupData>(message.Data);
							player.Name = data.name;
							player.Addons = data.addons;

							// Broadcast changes
							SignalChange();

							// Respond back to the player that all is well
							Send(clientID, new PlayerMessage(PlayerMessage.Identifiers.Setup, ResponseCodes.Success, ""));

							// Handle connection
							if (_connectingClients.Contains(clientID))
							{
								// Only the first Setup after connecting reaches this point. A
								// repeated Setup updates the name and addons and resyncs the
								// roster but sends no second Connected.
								SignalPlayerConnected(player);
								_connectingClients.Remove(clientID);
							}
						}
						break;
					}
				}
			}
		}

		// Interface
		public IPlayer[] All => _container.Players.ToArray();
		public IPlayer Get(int clientID) => _container.Get(clientID);
		public int Count => _container.Players.Count;
		public IPlayer LocalPlayer => null;

		// Private Methods
		private void SyncAll()
		{
			// This is really a handshake
			var json = _serializer.ToJson(_container);
			// The whole PlayerContainer is serialized, so every client receives the full roster,
			// not just the change.
			SendAll(new PlayerMessage(PlayerMessage.Identifiers.Sync, json));
		}

		private void Send(int clientID, PlayerMessage message)
		{
			var json = _serializer.ToJson(message);
			// The log label is the message kind, such as PlayerMessage.Setup. The payload is UTF-8
			// JSON, and the server's ShouldCompressMessages flag is passed through.
			var msg = new NetworkMessage(PlayerMessage.NetworkIdentifier, GetPlayerLogMessage(message), System.Text.Encoding.UTF8.GetBytes(json),
				_server.ShouldCompressMessages);
			_server.Send(clientID, msg);
		}

		private void SendAll(PlayerMessage message)
		{
			var json = _serializer.ToJson(message);
			var msg = new NetworkMessage(PlayerMessage.NetworkIdentifier, GetPlayerLogMessage(message), System.Text.Encoding.UTF8.GetBytes(json),
				_server.ShouldCompressMessages);
			_server.SendAll(msg);
		}

		private string GetPlayerLogMessage(PlayerMessage message)
		{
			return $"PlayerMessage.{message.Identifier}";
		}

		private void SignalChange()
		{
			OnChanged.SafeInvoke();
			SyncAll();
		}

		private void SignalPlayerConnected(Player player)
		{
			var json = _serializer.ToJson(player);
			// Local subscribers hear about the player before clients receive the Connected
			// broadcast carrying its JSON.
			OnPlayerConnected.SafeInvoke(player);
			SendAll(new PlayerMessage(PlayerMessage.Identifiers.Connected, json));
		}

		private void SignalPlayerDisconnected(Player player)
		{
			Debug.Log($"(SERVER) SignalPlayerDisconnected {player} ({player != null})");
			var json = _serializer.ToJson(player);
			OnPlayerDisconnected.SafeInvoke(player);
			SendAll(new PlayerMessage(PlayerMessage.Identifiers.Disconnected, json));
		}

		// Server Methods
		/// <summary>
		/// Drops the player from the roster as a disconnect does; an id not in the roster does nothing.
		/// </summary>
		public void Kick(int clientID)
		{
			if (_container.Get(clientID) != null) HandleClientDisconnected(clientID);
		}

		public void RefreshPlayerData(Player[] playerData)
		{
			for (int i = 0; i < playerData.Length; i++)
			{
				var updatedPlayer = playerData[i];

				// Need to replace this one
				var index = _container.Players.FindIndex(x => x.ClientID == updatedPlayer.ClientID);

				// IDs not already in the roster are ignored, and nothing here raises OnChanged or
				// sends a Sync.
				if (index != -1)
				{
					_container.Players.RemoveAt(index);
					_container.Players.Add(updatedPlayer);
				}
			}
		}
	}
}
