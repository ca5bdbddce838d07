using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
	/// <summary>
	/// The client connected in a multiplayer game.
	/// </summary>
	public interface IClient
	{
        /// <summary>
		/// The ID of the client.
		/// Normally set by Photon.
		/// </summary>
		int ClientID { get; }

        /// <summary>
        /// Gets the context, where all services are mapped to by interfaces, and can be retrieved.
        /// </summary>
        IContext Context { get; }

        /// <summary>
		/// Gets the interface handling sending and receiving commands.
		/// </summary>
        IClientCommandProcessor Commands { get; }

        /// <summary>
		/// THe interface handling Teams for the client.
		/// </summary>
	    IClientTeamManager Teams { get; }

        IClientPlayerManager Players { get; }

        /// <summary>
        /// Disposes the client.
        /// </summary>
        void Dispose();
	}
}
