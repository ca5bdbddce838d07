/*
 * Server-side transport: tracks connected player IDs and the master client, and sends messages
 * asynchronously to one player or to all. It raises callbacks for connections, disconnections,
 * host switches and received messages; the command processor subscribes to onClientConnected and
 * onMessageReceived.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
	public interface INetworkServer : IDisposable
	{
		public bool isActive { get; }

		public int[] connectedPlayerIds { get; }
		public int masterClientId { get; }

		public Action<int> onClientConnected { get; set; }
		public Action<int> onClientDisconnected { get; set; }
		public Action<int> onHostSwitched { get; set; }
		public Action<int, NetworkMessage> onMessageReceived { get; set; }

		public Async<AsyncNetworkResponse> Send(int playerId, NetworkMessage msg);
		public Async<AsyncNetworkResponse> SendAll(NetworkMessage msg);
		public Action<int> onClientConnectedEarly { get; set; }
		public Action<int> onClientDisconnectedEarly { get; set; }
		public int QueuedMessagesGoingOut { get; }
		public bool ShouldCompressMessages { get; }
	}
}
