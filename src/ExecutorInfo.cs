/*
 * Tells a response executor whether it is running on the server or on the master client.
 */
using System;

namespace Fennelia.Networking
{
	[Serializable]
	public struct ExecutorInfo
	{
		public bool isServer;
		public bool isMasterClient;
	}
}
