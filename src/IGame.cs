/*
 * Describes one game session as the rest of the code sees it: its server and client sides,
 * properties, players, hosting and online state, region and game code. Callbacks report server
 * changes, disconnection, host changes, players joining or leaving, and disbanding, while
 * CreateServer and DisposeServer manage the server side.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking.Games;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
	public interface IGame
	{
		public bool IsActive { get; }

		public Action<IServer> OnServerChanged { get; set; }
		public Action<string, string> onGameDisconnected { get; set; }
		public Action<INetworkPlayer> onHostChanged { get; set; }
		public Action<INetworkPlayer> onPlayerLeft { get; set; }
		public Action<INetworkPlayer> onPlayerJoined { get; set; }
		public Action<IGame> onDisbanded { get; set; }

		public bool isHosting { get; }
		public bool isOnline { get; }

		public IServer server { get; }
		public IClient client { get; }
		public IGameProperties properties { get; }

		public INetworkPlayer GetNetworkPlayer(int clientID);
		public IEnumerable<INetworkPlayer> AllPlayers { get; }

		public void CreateServer();
		public void DisposeServer();
		public void Disband();

		public NetworkRegion region { get; }

		public string gameCode { get; }
		public string[] GetNetworkActivityLog();
	}
}
