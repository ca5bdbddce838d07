using System;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Commands
{
	/// <summary>
	/// Processes the <see cref="ICommandRequest">requests</see> and <see cref="ICommandResponse">responses</see>.
	/// </summary>
	public interface ICommandProcessor
	{
        /// <summary>
        /// Triggers before a <see cref="ICommandResponse">response</see> is starting to get executed.
        /// </summary>
        Action<ICommandResponse> OnResponseExecutionStarted { get; set; }

        /// <summary>
        /// Triggers after a <see cref="ICommandResponse">response</see> has been executed.
        /// </summary>
        Action<ICommandResponse> OnResponseExecuted { get; set; }

        /// <summary>
        /// Validates <see cref="ICommandRequest">requests</see> the client sends before they are processed.
		/// 
        /// Sends the <see cref="ICommandRequest">request</see> to the server to get the serverside validation run.
		/// The request is not changed on the client, since the only way it should be changed is as a response from a validation.
        /// </summary>
        ValidationResult ValidateRequest(ICommandRequest request);

        /// <summary>
        /// Sends a request to the server. 
        /// </summary>
        void SendRequest(ICommandRequest request);

        /// <summary>
        /// Returns log of last couple of activities (sending, receiving, processing, builing and validating commands.)
        /// </summary>
        public string[] GetActivityLog();
    }
}
