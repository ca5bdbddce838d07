/*
 * Runs the server's command pipeline. Client messages tagged "cmd" are deserialized into requests,
 * checked by a spawned validator and, when valid, turned into responses by a spawned builder.
 * Server responses are queued for clients through the dispatch queue, executed locally by a
 * spawned executor, or both, depending on the process type. Each validator, builder and executor
 * is spawned from the serializer and despawned back to it around a single use. Initialize must run
 * before any connection or message is handled, and when statistics collection is enabled an
 * analyzer timer wraps each request and response.
 */
using System;
using Zenject;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;

namespace Fennelia.Networking.Commands
{
    public partial class ServerCommandProcessor : IServerCommandProcessor, IInitializable, IDisposable
    {
        private INetworkServer _networkServer;
        private ICommandSerializer _commandSerializer;
        /// <summary>
        /// Null when no provider is bound; connecting clients then get no sync request.
        /// </summary>
        private ISyncCommandProvider _syncCommandProvider;
        private readonly IServerCommandDispatchQueue _commandDispatchQueue;
        /// <summary>
        /// Created here and also passed to the dispatch queue on every send to clients.
        /// </summary>
        private ServerCommandAnalyzer _serverCommandAnalyzer;
        /// <summary>
        /// Off until EnableCommandStatisticsCollection turns it on; while it is off, no analyzer
        /// timers start or stop.
        /// </summary>
        private bool _isCommandStatisticsCollectionEnabled;

        [Inject]
        public ServerCommandProcessor(INetworkServer networkServer, ICommandSerializer commandSerializer,
            [InjectOptional] ISyncCommandProvider syncCommandProvider, IServerCommandDispatchQueue commandDispatchQueue)
        {
            _networkServer = networkServer;
            _commandSerializer = commandSerializer;
            _syncCommandProvider = syncCommandProvider;
            _commandDispatchQueue = commandDispatchQueue;
            _serverCommandAnalyzer = new ServerCommandAnalyzer();
        }

        /// <summary>
        /// Subscribes to server events; Zenject calls this after construction, and without it no
        /// client connection or message reaches the processor.
        /// </summary>
        public void Initialize()
        {
            _networkServer.onClientConnected += HandleClientConnected;
            _networkServer.onMessageReceived += HandleMessageFromClient;
        }

        /// <summary>
        /// Unsubscribes the handlers added in Initialize and clears the received, executed and
        /// processing-started callbacks.
        /// </summary>
        public void Dispose()
        {
            _networkServer.onClientConnected -= HandleClientConnected;
            _networkServer.onMessageReceived -= HandleMessageFromClient;

            OnRequestReceived = null;
            OnResponseExecuted = null;
            OnRequestProcessedStarted = null;
        }

        private void Log(string message)
        {
            // Only logs when verbose server command logging is enabled in settings.
            if (LavaNetSettings.EnableServerCommandProcessorVerboseLogging) UnityEngine.Debug.Log($"<color=green>Server</color> CMD: {message}");
        }

        /// <summary>
        /// Runs on every connection; when a provider is bound, the client's sync request goes
        /// through normal client validation and building.
        /// </summary>
        private void HandleClientConnected(int clientID)
        {
            // If the server has a Sync Request Provider, then process its request for the connected client
            if (_syncCommandProvider != null)
            {
                ICommandRequest request = _syncCommandProvider.GetRequest(clientID);

                // A null request from the provider makes ProcessRequest throw
                // ArgumentNullException.
                ProcessClientRequest(request, clientID);
            }
        }

        /// <summary>
        /// First deserializes the command to a request.
        /// Notifies a potential handler of the request.
        /// Then processes the request to now build a serverside response.
        /// </summary>
        /// <param name="clientID">The client ID that the response comes from.</param>
        /// <param name="msg">The message holding the encoded command.</param>
        private void HandleMessageFromClient(int clientID, NetworkMessage msg)
        {
            // Messages with any other identifier are ignored by this handler.
            if (msg.Identifier != "cmd")
                return;

            // The response identifier read from the message is passed on to ProcessRequest.
            ICommandRequest request = _commandSerializer.DeserializeRequest(msg.DataString, out int responseIdentifier);

            OnRequestReceived.SafeInvoke(clientID, request);

            ProcessRequest(request, clientID, false, responseIdentifier: responseIdentifier);
        }

        /// <summary>
        /// Spawns the request's validator, runs it with server-side validation info, then despawns
        /// it; a null request throws before anything is spawned.
        /// </summary>
        private ValidationResult ValidateRequest(ICommandRequest request, int clientID, bool isServerCreatedRequest)
        {
            if (request == null) throw new ArgumentNullException("request");

            // isValidatingOnServer is always true and isMasterClient always false here; only the
            // origin flag varies between calls.
            ValidationInfo validationInfo = new ValidationInfo()
            {
                isValidatingOnServer = true,
                isServerCreatedRequest = isServerCreatedRequest,
                isMasterClient = false
            };

            // Get the validator from the factory
            (string identifier, ICommandRequestValidator validator) = _commandSerializer.SpawnValidator(request);

            // Validate the request (respecting the origin of the request (server or client))
            ValidationResult validationResult = validator.Validate(request, clientID, validationInfo);

            // Despawn the validator
            _commandSerializer.DespawnValidator(identifier, validator);

            return validationResult;
        }

        /// <summary>
        /// Central request path: starts a timer, raises the start callback, validates, and then
        /// either builds responses and returns true or raises the failure callback and returns
        /// false.
        /// </summary>
        private bool ProcessRequest(ICommandRequest request, int clientID, bool isServerCreatedRequest, bool skipValidation = false, int responseIdentifier = 0)
        {
            if (request == null) throw new ArgumentNullException("request");

            // The identifier names the statistics entry; a request with identifier X is timed
            // under "X.Request".
            string identifier = _commandSerializer.GetIdentifier(request.GetType());
            // When statistics are off the index stays 0 and is never passed to Stop.
            int index = _isCommandStatisticsCollectionEnabled ? _serverCommandAnalyzer.Start(identifier + ".Request") : 0;

            OnRequestProcessedStarted?.Invoke(request);
            LogActivity(request);

            // Validation always runs, even when skipValidation is set; the flag only lets a failed
            // result through.
            var validationResult = ValidateRequest(request, clientID, isServerCreatedRequest);

            // For example, a server request processed without validation whose validator fails
            // still reaches the builder and returns true.
            if (skipValidation || validationResult.success)
            {
                (string handle, ICommandResponseBuilder builder) = _commandSerializer.SpawnResponseBuilder(request);
                // If the validation was successful, then build the response and send it back

                var responseCountAsync = builder.Build(request, clientID);

                Log($"<color=yellow><b><-</b> Processing <b>Request</b></color> (<color=cyan>{identifier}</color>) from client {clientID}. Was valid, response built and <b>{responseCountAsync}</b> process containers received.");

                // The timer stops after Build returns and before the builder is despawned.
                if (_isCommandStatisticsCollectionEnabled)
                {
                    _serverCommandAnalyzer.Stop(index);
                }

                _commandSerializer.DespawnResponseBuilder(handle, builder);

                // The response was built, so processing succeeded, even when a skipped validation
                // failed.
                return true;
            }

            // The failure path stops the timer too, so a started timer is stopped on either return
            // path.
            if (_isCommandStatisticsCollectionEnabled)
            {
                _serverCommandAnalyzer.Stop(index);
            }

            // If it wasn't valid the client will automatically reset it's current dataunit, since it was never valid to begin with
            OnRequestProcessFailedValidation.SafeInvoke(request);

            Log($"<color=yellow><b><-</b> Processing <b>Request</b></color> (<color=cyan>{identifier}</color>). <color=red>Was invalid!</color>");

            return false;
        }

        #region ICommandProcessor
        // Events
        public Action<int, ICommandRequest> OnRequestReceived { get; set; }
        public Action<ICommandRequest> OnRequestProcessedStarted { get; set; }
        /// <summary>
        /// Raised when a request fails validation and skipValidation is not set.
        /// </summary>
        public Action<ICommandRequest> OnRequestProcessFailedValidation { get; set; }
        /// <summary>
        /// Raised only when a response is executed on the server, before its executor is spawned.
        /// </summary>
        public Action<ICommandResponse> OnResponseExecutionStarted { get; set; }
        public Action<ICommandResponse> OnResponseExecuted { get; set; }

        // Request
        public ValidationResult ValidateRequest(ICommandRequest request, int clientID = -1)
        {
            // A clientID of -1 marks the request as server-created; for example
            // ValidateRequest(req) validates with isServerCreatedRequest true, while
            // ValidateRequest(req, 4) validates it as coming from client 4.
            return ValidateRequest(request, clientID, clientID == -1);
        }

        public bool ProcessClientRequest(ICommandRequest request, int clientID)
        {
            // Negative IDs are reserved for server requests, which use -1.
            if (clientID < 0)
                throw new InvalidOperationException("The clientID supplied indicates that you should use the ProcessServerRequest-method instead.");

            return ProcessRequest(request, clientID, false);
        }

        public bool ProcessServerRequest(ICommandRequest request)
        {
            // Server requests use client ID -1 and set the server-created flag.
            return ProcessRequest(request, -1, true);
        }

        public bool ProcessServerRequestWithoutValidation(ICommandRequest request)
        {
            // Sets skipValidation, so the builder runs whatever the validator returns.
            return ProcessRequest(request, -1, true, true);
        }

        // Response
        public void ProcessServerResponse(ICommandResponse response, ResponseProcessType type, int[] clientIDs = null)
        {
            // Checks the client list against the process type, queues delivery to clients, then
            // executes locally for the ExecuteOnServer variants; a null response throws before any
            // timer starts.
            if (response == null) throw new ArgumentNullException("response");
            string identifier = _commandSerializer.GetIdentifier(response.GetType());
            int index = _isCommandStatisticsCollectionEnabled ? _serverCommandAnalyzer.Start(identifier + ".Response") : 0;

            // Allowed combinations: SendToAll types need null clientIDs, SendToClients types need
            // a non-empty array, and ExecuteOnServer needs null.
            bool sendToAll = type == ResponseProcessType.SendToAll || type == ResponseProcessType.SendToAllAndExecuteOnServer;

            if (sendToAll && clientIDs != null)
                throw new InvalidOperationException("When sending to all clients the clientIDs array must be null.");

            bool sendToClients = type == ResponseProcessType.SendToClients || type == ResponseProcessType.SendToClientsAndExecuteOnServer;

            if (sendToClients)
            {
                if (clientIDs == null || clientIDs.Length == 0)
                    throw new InvalidOperationException("When sending to specific clients the clientIDs array must NOT be null or empty.");
            }

            // For example, ExecuteOnServer with clientIDs {2} throws here, while SendToClients
            // with {2, 5} passes and is queued for those two clients only.
            if (!sendToAll && !sendToClients && clientIDs != null)
                throw new InvalidOperationException("When executing on server only, the clientIDs array must null.");

            // Clients are queued before any server execution, and the analyzer is passed along
            // with the message.
            if (sendToAll || sendToClients)
                _commandDispatchQueue.QueueMessageToClients(response, clientIDs, sendToAll, _serverCommandAnalyzer);

            bool executed = false;

            // Handle the serverside execution
            switch (type)
            {
                // Only these three types execute locally; SendToAll and SendToClients match no
                // case, so executed stays false and OnResponseExecuted is not raised.
                case ResponseProcessType.ExecuteOnServer:
                case ResponseProcessType.SendToAllAndExecuteOnServer:
                case ResponseProcessType.SendToClientsAndExecuteOnServer:
                    OnResponseExecutionStarted?.Invoke(response);
                    Log($"<color=magenta><b>!</b> Executing <b>Response</b></color>: <color=cyan>{_commandSerializer.GetIdentifier(response.GetType())}</color>");

                    // Executors run by the server always see isServer true and isMasterClient
                    // false.
                    ExecutorInfo executorInfo = new ExecutorInfo()
                    {
                        isServer = true,
                        isMasterClient = false
                    };

                    (string handle, ICommandResponseExecutor executor) = _commandSerializer.SpawnResponseExecutor(response);
                    executor.Execute(response, executorInfo);
                    executed = true;
                    // The executor is despawned right after Execute returns, so it is not held for
                    // later work.
                    _commandSerializer.DespawnResponseExecutor(handle, executor);

                    break;
            }

            if (executed)
            {
                OnResponseExecuted.SafeInvoke(response);
            }

            // The timer stops after both queuing and execution, so it covers both.
            if (_isCommandStatisticsCollectionEnabled)
            {
                _serverCommandAnalyzer.Stop(index);
            }
        }
        #endregion
        /// <summary>
        /// Writes statistics only when collection is enabled; otherwise it just logs an error.
        /// </summary>
        public void StoreCommandStatisticsToFile(string filePath)
        {
            if (_isCommandStatisticsCollectionEnabled)
            {
                _serverCommandAnalyzer.StoreCommandStatisticsToFile(filePath);
            }
            else
            {
                UnityEngine.Debug.LogError("Command Statistics Collection is not enabled!");
            }
        }

        /// <summary>
        /// Sets the local flag and forwards it to the dispatch queue so both start or stop
        /// collecting together.
        /// </summary>
        public void EnableCommandStatisticsCollection(bool isEnabled)
        {
            _isCommandStatisticsCollectionEnabled = isEnabled;
            _commandDispatchQueue.EnableCommandStatisticsCollection(isEnabled);
        }

        // Handle interface variations
        #region ICommandProcessor
        public ValidationResult ValidateRequest(ICommandRequest request)
            => ValidateRequest(request, -1);

        /// <summary>
        /// On the server, sending a request means processing it as a validated server request; the
        /// success result is discarded.
        /// </summary>
        public void SendRequest(ICommandRequest request)
            => ProcessServerRequest(request);
        #endregion
    }
}
