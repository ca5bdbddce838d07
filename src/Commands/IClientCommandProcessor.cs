using System;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Commands
{
	/// <summary>
	/// Processes the <see cref="ICommandRequest">requests</see> and <see cref="ICommandResponse">responses</see> for a client.
	/// </summary>
	public interface IClientCommandProcessor : ICommandProcessor
	{
        /// <summary>
        /// Triggers before a <see cref="ICommandRequest">request</see> has been send to the server.
        /// </summary>
        Action<ICommandRequest> OnRequestSent { get; set; }

        /// <summary>
        /// Triggers when a request has been queued, but not yet sent to the server.
        /// </summary>
        Action<string> OnResponseQueued { get; set; }

         /// <summary>
        /// Validates a client command request as the server would, except considered a server request, since otherwise it's not validated.
        /// </summary>
        ValidationResult ValidateRequestAsServer(ICommandRequest request);

        /// <summary>
        /// Number of <see cref="ICommandRequest">requests</see> waiting to be sent to the server.
        /// </summary>
        int QueueCount { get; }

        /// <summary>
        /// Deletes any <see cref="ICommandRequest">requests</see> or <see cref="ICommandResponse">responses</see> not yet processed.
        /// </summary>
        void ClearQueue();

        /// <summary>
		/// Starts processing all <see cref="ICommandResponse">responses</see> from the server, by executing the <see cref="ICommandResponseExecutor">executors</see> for them.
		/// If a command can't be executed instantly, the processing will stop, and the processing will continue when the command has finished executing.
		/// </summary>
		void ProcessQueue();

        /// <summary>
        /// Changes the mode of <see cref="ICommandResponse">responses</see> from the server that should be processed.
        /// </summary>
        void SetProcessingMode(CommandProcessingMode mode);

        /// <summary>
        /// Peeks the response queue. Returns false if the queue is empty.
        /// </summary>
        bool TryPeekQueue(out ICommandResponse response);

        /// <summary>
		/// Total kilobytes sent in the current session
		/// </summary>
		public int TotalSentKiloBytes { get; }

        /// <summary>
        /// Average round trip time, in milliseconds. 
        /// </summary>
        int AverageRoundTripTime { get; }

        /// <summary>
        /// Maximum round trip time, in milliseconds.
        /// </summary>
        int MaximumRoundTripTime { get; }

        /// <summary>
        /// Minimum round trip time, in milliseconds.
        /// </summary>
        int MinimumRoundTripTime { get; }
	}
}
