using System;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Processes the requests and responses for the server.
    /// </summary>
    public interface IServerCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// Triggers after a <see cref="ICommandRequest">request</see> has been received from a client. (Including before it has been analyzed)
        /// </summary>
        Action<int, ICommandRequest> OnRequestReceived { get; set; }

        /// <summary>
        /// Triggers when a <see cref="ICommandRequest">request</see> starts being processed, before it is validated.
        /// </summary>
        Action<ICommandRequest> OnRequestProcessedStarted { get; set; }

        /// <summary>
        /// Triggers after a <see cref="ICommandRequest">request</see> has been received finished being processed in an invalid state. It's not built into into a response.
        /// </summary>
        Action<ICommandRequest> OnRequestProcessFailedValidation { get; set; }

        /// <summary>
        /// Validates a requests from a client by running the validator that belongs to it.
        /// </summary>
        /// <param name="request">The request sent by the client</param>
        /// <param name="clientID">The Client sending the message</param>
        ValidationResult ValidateRequest(ICommandRequest request, int clientID = -1);

        /// <summary>
        /// Validates a request from the server.
        /// 
        /// Products a response that is sent to all clients on when it's finished if valid.
        /// </summary>
        /// <param name="request">The request sent by the server</param>
        /// <returns>True if the request processing succeeded, otherwise false. </returns>
        bool ProcessServerRequest(ICommandRequest request);

        /// <summary>
        /// Processes a request from the server without validating it.
        /// </summary>
        /// <param name="request">The request sent by the server</param>
        /// <returns>True if the request processing succeeded, otherwise false. </returns>
        bool ProcessServerRequestWithoutValidation(ICommandRequest request);

        /// <summary>
        /// Processes a response from a request sent by the server.
        /// 
        /// How to process the response when it's finshed can be set.
        /// </summary>
        void ProcessServerResponse(ICommandResponse response, ResponseProcessType type, int[] clientIDs = null);

        /// <summary>
        /// Writes only if collection was enabled through EnableCommandStatisticsCollection.
        /// </summary>
        void StoreCommandStatisticsToFile(string filePath);

        /// <summary>
        /// Also switches collection in the dispatch queue.
        /// </summary>
        void EnableCommandStatisticsCollection(bool isEnabled);
    }
}
