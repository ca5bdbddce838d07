using Fennelia.Utilities;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking
{
	/// <summary>
	/// Builds a response for a <see cref="ICommandRequest">request</see> on the server.
	/// 
	/// Normally used when the server receives a request from a client.
	/// 
	/// It can be used to, for example, change players scores before the request is processed.
	/// 
	/// Builders should normally not store any states, since instances are created and destroyed when validations are requested.
	/// </summary>
	public interface ICommandResponseBuilder
	{
        /// <summary>
        /// Builds a number of responses to be processed on the server and and sent over the network.
        /// The function should return the number of responses added to it, that should be sent over the network. 
        /// </summary>
		Async<int> Build(ICommandRequest request, int clientID);
	}
}
