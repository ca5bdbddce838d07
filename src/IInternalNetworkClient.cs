/*
 * Extends the network client interface with disposal and a settable callback that takes a string.
 */
using System;

namespace Fennelia.Networking {
	public interface IInternalNetworkClient : INetworkClient, IDisposable {
		/// <summary>
		/// Has a getter and a setter, so callers can read or replace it.
		/// </summary>
		Action<string> onDisconnectedEarly { get; set; }
	}
}
