/*
 * Tells a validator where it runs and whether the server created the request.
 */
using System;

namespace Fennelia.Networking
{
	[Serializable]
	public struct ValidationInfo
	{
		public bool isValidatingOnServer;
		public bool isServerCreatedRequest;
		public bool isMasterClient;
	}
}
