/*
 * A joined network game with shared properties. It exposes its identity, name, platform, game type
 * and crossplay realm, its client and server transports, its players and master client, and
 * settings such as visibility, invite-only, openness and maximum players. Callbacks report
 * disconnection, updates, players joining or leaving, and host changes.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
	public interface INetworkGame : INetworkProperties, IDisposable
	{
		public Action<string, string> onDisconnected { get; set; }
		public Action onUpdated { get; set; }
		public Action<INetworkPlayer> onPlayerJoined { get; set; }
		public Action<INetworkPlayer> onPlayerLeft { get; set; }
		public Action<INetworkPlayer> onHostChanged { get; set; }

		public string gameId { get; }
		public string gameName { get; set; }
        public string platformName { get; set; }
        public byte gameType { get; }
		public byte crossplayRealm { get; set; }

        public string psSessionID { get; set; }
		public INetworkClient client { get; }
		public INetworkServer server { get; }
		public int playerCount { get; }
		public INetworkPlayer localPlayer { get; }
		public INetworkPlayer[] players { get; }
		/// <summary>
		/// The master client ID is also exposed by the server transport.
		/// </summary>
		public int masterClientId { get; }

		public bool isConnected { get; }
		public bool isVisible { get; set; }
		public bool isInviteOnly { get; set; }
		public bool isOpen { get; set; }
		public int maxPlayers { get; set; }
		public string ApplicationVersion { get; }
		public int averageEloRating { get; }

		/// <summary>
		/// Leaving is asynchronous and resolves to a network response.
		/// </summary>
		public Async<AsyncNetworkResponse> Leave();

		public NetworkRegion region { get; }

		public void LogActivity(string activity);
		public string[] GetActivityLog();
	}
}
