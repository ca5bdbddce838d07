/*
 * A player in a network game, with shared properties, identity, name, and local, server and active
 * flags.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
	public interface INetworkPlayer : INetworkProperties, IDisposable
	{
		public Action onUpdated { get; set; }

		public int id { get; }
		public string userID { get; }
		public string name { get; }
		public bool isLocal { get; }
		public bool isServer { get; }
		public bool isActive { get; }
	}
}
