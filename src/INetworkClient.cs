/*
 * Client-side transport: sends full network messages asynchronously or simple byte-tagged messages
 * to target player IDs. It raises callbacks for received messages and host switches, and reports
 * round-trip time and kilobytes sent.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
	public interface INetworkClient : IDisposable
	{
		public int localPlayerId { get; }
		public bool isMasterClient { get; }

		public Action<INetworkPlayer> OnHostSwitched { get; set; }
		public Action<NetworkMessage> onMessageReceived { get; set; }
        public Action<byte, object> onSimpleMessageReceived { get; set; }

        public bool ShouldCompressMessages { get; }

		public Async<AsyncNetworkResponse> Send(NetworkMessage msg);
        public void SendSimple(byte identifier, object data, int[] targets, bool reliable = false);

        public int RoundTripTime { get; }

        public int TotalSentKiloBytes { get; }
    }
}
