/*
 * Runs the client side of the command pipeline. Requests are validated locally, given a rising
 * response number, serialized and sent to the server, while incoming "cmd" messages and unpacked
 * "cmds" batches are stored as raw strings in a first-in-first-out queue. ProcessQueue
 * deserializes and runs one queued response per call through a pooled executor, unless the
 * processing mode allows only sync commands and the response is not one. Validators and executors
 * are borrowed from the command serializer and handed back after each use, messages only arrive
 * once Initialize attaches the receive handler, and Tick samples the client's round-trip time for
 * the latency figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Time = UnityEngine.Time;
using Fennelia.Utilities;

namespace Fennelia.Networking.Commands
{
    [Serializable]
    public class ClientCommandProcessor : IClientCommandProcessor, ICommandProcessor, IInitializable, IDisposable, ITickable
    {
        private INetworkClient _networkClient;
        private ICommandSerializer _commandSerializer;
        private IJsonSerializer _jsonSerializer;

        [SerializeField]
        private int _responseIdentifier;

        private CommandProcessingMode _processingMode;

        /// <summary>
        /// Holds serialized responses in arrival order; deserialization waits until they are
        /// processed or peeked.
        /// </summary>
        [SerializeField]
        private Queue<string> _queue = new Queue<string>();

        /// <summary>
        /// Newest-first list of the most recently processed response types, trimmed to five in
        /// ProcessQueue.
        /// </summary>
        private List<string> _activityLog = new List<string>();
        
        /// <summary>
        /// Countdown in seconds; starting at 1 takes the first latency sample about one second
        /// after ticking begins, and later samples come about every ten seconds.
        /// </summary>
        private float _latencySampleTimer = 1f;
        /// <summary>
        /// Keeps at most the 64 most recent samples, which form the window for the average.
        /// </summary>
        private Queue<int> _latencySamples = new Queue<int>();
        /// <summary>
        /// Start at opposite extremes so the first sample sets both; they cover every sample ever
        /// taken, not only the 64 kept.
        /// </summary>
        private int _minRoundTripTime = int.MaxValue;
        private int _maxRoundTripTime = int.MinValue;

        [Inject]
        public ClientCommandProcessor(INetworkClient networkClient, ICommandSerializer commandSerializer, IJsonSerializer jsonSerializer)
        {
            _networkClient = networkClient;
            _commandSerializer = commandSerializer;
            _jsonSerializer = jsonSerializer;
        }

        private class ResponseWaiter
        {
            public int responseIdentifier;
            public float timestamp;
            public Async async;
        }

        /// <summary>
        /// A log of all recent activity for debugging
        /// </summary>
        public string[] GetActivityLog()
        {
            return _activityLog.ToArray();
        }

        public void Initialize()
        {
            _networkClient.onMessageReceived += HandleNetworkMessage;
        }

        /// <summary>
        /// Detaches the receive handler before emptying the queue so nothing new is queued
        /// afterwards. ClearQueue logs through the network client, so it runs before that reference
        /// is cleared.
        /// </summary>
        public void Dispose()
        {
            if (_networkClient != null)
            {
                _networkClient.onMessageReceived -= HandleNetworkMessage;
            }
            
            ClearQueue();

            _networkClient = null;
            _commandSerializer = null;

            OnRequestSent = null;
            OnResponseQueued = null;
            OnResponseExecutionStarted = null;
            OnResponseExecuted = null;
        }

        private void Log(string message)
        {
            if (LavaNetSettings.EnableClientCommandProcessorVerboseLogging)
                UnityEngine.Debug.Log("<color=yellow>Client</color> CMD (" + _networkClient.localPlayerId + ") " + message);
        }

        /// <summary>
        /// Borrows a validator for the request's type from the serializer and runs it with the
        /// local player id and a context saying whether the check stands for the server and whether
        /// this client is master. The validator is then returned under the type key handed back
        /// with it.
        /// </summary>
        private ValidationResult ValidateRequest(ICommandRequest request, bool isValidatingOnServer, bool isServerCreatedRequest)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var validationInfo = new ValidationInfo() {
                isValidatingOnServer = isValidatingOnServer,
                isServerCreatedRequest = isServerCreatedRequest,
                isMasterClient = _networkClient.isMasterClient
            };

            var typeIdValidator = _commandSerializer.SpawnValidator(request);
            var validator = typeIdValidator.Item2;
            var result = validator.Validate(request, _networkClient.localPlayerId, validationInfo);
            _commandSerializer.DespawnValidator(typeIdValidator.Item1, validator);

            return result;
        }

        /// <summary>
        /// A "cmd" message carries one response, while "cmds" carries a JSON batch whose inner
        /// messages are queued in batch order; any other tag is ignored here.
        /// </summary>
        private void HandleNetworkMessage(NetworkMessage msg)
        {
            if (msg.Identifier == "cmd")
            {
                QueueResponse(msg);
            }
            else if (msg.Identifier == "cmds")
            {
                var batchedData = _jsonSerializer.FromJson<BatchedNetworkMessageData>(msg.DataString);
                
                for (int i = 0; i < batchedData.Messages.Count; i++)
                {
                    var currentMsg = batchedData.Messages[i];
                    QueueResponse(currentMsg);
                }
                
                Log($"Received and queued:{batchedData.Messages.Count} messages from the server.");
            }
        }

        /// <summary>
        /// Only the payload text is queued; the identifier goes to queue listeners.
        /// </summary>
        void QueueResponse(NetworkMessage msg)
        {
            _queue.Enqueue(msg.DataString);
            OnResponseQueued.SafeInvoke(msg.Identifier);
        }

        /// <summary>
        /// Takes an executor from the pool before the mode check; an aborted response hands it
        /// straight back.
        /// </summary>
        private void ExecuteResponse(ICommandResponse response)
        {
            var type = response.GetType();
            (string, ICommandResponseExecutor) typeIdExecutor = _commandSerializer.SpawnResponseExecutor(response);
            var executor = typeIdExecutor.Item2;

            bool executeCommand = false;

            bool isSyncCommand = _commandSerializer.IsSyncCommand(type);

            // In AllowOnlySyncCommands mode only types the serializer marks as sync run, and in
            // any other mode everything runs. A non-sync response arriving in that mode has
            // already left the queue, so it is only logged as aborted and no execution callbacks
            // fire.
            if (_processingMode == CommandProcessingMode.AllowOnlySyncCommands)
            {
                executeCommand = isSyncCommand;
            }
            else
            {
                executeCommand = true;
            }

            string typeIdentifier = _commandSerializer.GetIdentifier(type);
            
            if (!executeCommand)
            {
                Log("<color=magenta><b>!</b> Response Execution</color> was <color=red>ABORTED</color>: <color=cyan>" + typeIdentifier + "</color>");
                _commandSerializer.DespawnResponseExecutor(typeIdExecutor.Item1, executor);
                return;
            }

            if (isSyncCommand)
            {
                Log("<color=magenta><b>!</b> Response Executed (<b>SYNC</b>)</color>: <color=cyan>" + typeIdentifier + "</color>");
            }
            else
            {
                Log("<color=magenta><b>!</b> Response Executed</color>: <color=cyan>" + typeIdentifier + "</color>");
            }

            // Listeners hear of the start before the executor runs and of the end after it
            // returns; the executor goes back to the pool only after both.
            OnResponseExecutionStarted?.Invoke(response);

            executor.Execute(response, new ExecutorInfo
            {
                isServer = false,
                isMasterClient = _networkClient.isMasterClient
            });

            OnResponseExecuted.SafeInvoke(response);

            _commandSerializer.DespawnResponseExecutor(typeIdExecutor.Item1, executor);
        }

        /// <summary>
        /// Callback for when a command request is sent
        /// </summary>
        public Action<ICommandRequest> OnRequestSent { get; set; }
        /// <summary>
        /// Callback for when a command response is queued
        /// </summary>
        public Action<string> OnResponseQueued { get; set; }

        /// <summary>
        /// Callback for when a command response starts executing
        /// </summary>
        public Action<ICommandResponse> OnResponseExecutionStarted { get; set; }
        /// <summary>
        /// Callback for when a command response finished executing
        /// </summary>
        public Action<ICommandResponse> OnResponseExecuted { get; set; }

        /// <summary>
        /// number of responses queued up client side
        /// </summary>
        public int QueueCount { get { return _queue.Count; } }


        /// <summary>
        /// Shared validation, run as if on the server for a server-created request.
        /// </summary>
        public ValidationResult ValidateRequestAsServer(ICommandRequest request)
        {
            return ValidateRequest(request, true, true);
        }

        /// <summary>
        /// Shared validation, run as a client checking its own request.
        /// </summary>
        public ValidationResult ValidateRequest(ICommandRequest request)
        {
            return ValidateRequest(request, false, false);
        }

        /// <summary>
        /// Sends a request to the server, the server will return a command response
        /// </summary>
        /// <param name="request"></param>
        public void SendRequest(ICommandRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var requestType = request.GetType();
            var identifier = _commandSerializer.GetIdentifier(requestType);

            // A request that fails local validation is never sent, does not advance the response
            // number and does not fire OnRequestSent.
            var result = ValidateRequest(request);
            if (!result.success)
            {
                Log("<color=green><b>-></b> Sending <b>Request</b> <color=red>FAILED!</color> (was invalid)</color>: <color=cyan>" + identifier + "</color>");
                return;
            }

            // The number is embedded in the serialized request, so each sent request carries a new
            // value.
            _responseIdentifier++;

            var serializedRequest = _commandSerializer.SerializeRequest(request, _responseIdentifier);

            var networkMessage = new NetworkMessage("cmd", identifier, System.Text.Encoding.UTF8.GetBytes(serializedRequest), _networkClient.ShouldCompressMessages);

            Log("<color=green><b>-></b> Sending <b>Request</b></color>: <color=cyan>" + identifier + "</color>");
            _networkClient.Send(networkMessage);

            OnRequestSent.SafeInvoke(request);
        }

        /// <summary>
        /// Call this to dequeue and execute responses that need to be executed from the queue
        /// </summary>
        public void ProcessQueue()
        {
            // Handles at most one response per call, so draining the queue takes repeated calls;
            // on an empty queue it does nothing.
            if (_queue.Count > 0)
            {
                var serializedResponse = _queue.Dequeue();

                Log("Processing Queue: " + serializedResponse);
                var response = _commandSerializer.DeserializeResponse(serializedResponse);
                // Newest entries go to the front, so inserting a sixth entry makes the count six
                // and the oldest entry at the end is removed.
                _activityLog.Insert(0, "Response: " + response.GetType().FullName);

                if (_activityLog.Count > 5)
                {
                    _activityLog.RemoveAt(_activityLog.Count - 1);
                }

                ExecuteResponse(response);
            }
        }

        public void ClearQueue()
        {
            Log("Clearing Queue");
            _queue.Clear();
        }

        /// <summary>
        /// Sets the CommandProcessingMode for the processor, if AllowOnlySyncCommands then every command queued up that is not marked as "Sync" will get skipped
        /// </summary>
        public void SetProcessingMode(CommandProcessingMode mode)
        {
            Log($"Client Processing Mode set to <color=magenta>{mode}</color>");
            _processingMode = mode;
        }

        /// <summary>
        /// Peeks the first response response in the queue and returns true if successful
        /// </summary>
        public bool TryPeekQueue(out ICommandResponse response)
        {
            if (_queue.Count > 0)
            {
                // Deserializes the head without removing it, so each peek builds a fresh response
                // object and ProcessQueue deserializes the same text again later.
                var nextSerializedResponse = _queue.Peek();
                response = _commandSerializer.DeserializeResponse(nextSerializedResponse);
                return true;
            }
            else
            {
                response = null;
                return false;
            }
        }

        public int TotalSentKiloBytes => _networkClient.TotalSentKiloBytes;

        /// <summary>
        /// Measured by sampling over time every ten seconds
        /// </summary>
        public int AverageRoundTripTime => _latencySamples.Count > 0 ? (int)_latencySamples.Average() : 0;
        /// <summary>
        /// Both extremes report 0 until the first sample, then lifetime values rather than values
        /// from the 64-sample window.
        /// </summary>
        public int MaximumRoundTripTime => _latencySamples.Count > 0 ? _maxRoundTripTime : 0;
        public int MinimumRoundTripTime => _latencySamples.Count > 0 ? _minRoundTripTime : 0;

        /// <summary>
        /// When the countdown drops below zero, records the client's round-trip time, updates the
        /// extremes, drops the oldest sample beyond 64 and restarts the countdown. With deltaTime
        /// 0.5 the timer reads 0.5, then 0.0, then -0.5, so the first sample is taken on the third
        /// tick.
        /// </summary>
        public void Tick()
        {
            _latencySampleTimer -= Time.deltaTime;

            if (_latencySampleTimer < 0f)
            {
                var roundTrip = _networkClient.RoundTripTime;
                if (roundTrip < _minRoundTripTime)
                {
                    _minRoundTripTime = roundTrip;
                }

                if (roundTrip > _maxRoundTripTime)
                {
                    _maxRoundTripTime = roundTrip;
                }

                _latencySamples.Enqueue(_networkClient.RoundTripTime);

                if (_latencySamples.Count > 64)
                {
                    _latencySamples.Dequeue();
                }

                // Resetting to a fixed 10 discards any overshoot past zero, so intervals run
                // slightly longer than ten seconds.
                _latencySampleTimer = 10;
            }
        }
    }
}
