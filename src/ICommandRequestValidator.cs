using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking
{
	/// <summary>
	/// Validator used for <see cref="ICommandRequest">requests</see> from the client.
	/// 
	/// Validators should normally not store any states, since instances are created and destroyed when validations are requested.
	/// </summary>
	public interface ICommandRequestValidator
	{
        /// <summary>
        /// clientID is -1 for requests created by the server.
        /// </summary>
        ValidationResult Validate(ICommandRequest request, int clientID, ValidationInfo info);
	}
}
