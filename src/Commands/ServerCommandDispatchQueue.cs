using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using Time = UnityEngine.Time;
using Fennelia.GameConfig;
using Fennelia.Utilities;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Server side of the outgoing flow. Responses are queued, then sent each Tick in batches of
    /// messages that share recipients, throttled to a byte budget per second.
    /// </summary>
    public class ServerCommandDispatchQueue : IServerCommandDispatchQueue, IInitializable, ITickable, IDisposable
    {
        private ICommandSerializer _commandSerializer;
        private readonly INetworkServer _networkServer;
        private readonly IJsonSerializer _serializer;
        private readonly IGameConfig _gameConfig;

        private Queue<QueuedNetworkMessage> _messageQueue = new Queue<QueuedNetworkMessage>();
        /// <summary>
        /// Responses for the master client, which the server also runs locally. These are sent
        /// every Tick, bypassing the throttle.
        /// </summary>
        private Queue<QueuedNetworkMessage> _serverClientQueue = new Queue<QueuedNetworkMessage>();

        private bool _isCommandStatisticsCollectionEnabled;

        // Speed limiting (for file downloads or other large data transfers)
        private int _maxBatchedSizeInBytes;
        private int _bytesSentLastSecond;
        private List<BytesSentInfo> _bytesSentInfos = new List<BytesSentInfo>();
        private Queue<BytesSentInfo> _pooledBytesSentInfos = new Queue<BytesSentInfo>();
        /// <summary>
        /// Window length for the bytes-per-second figure; records older than this stop counting
        /// toward the budget.
        /// </summary>
        private float _sendIntervalSeconds = 1f;

        private bool _sendingIsTemporarilyPaused;
        private bool _shouldSendDataInIntervals;

        private class BytesSentInfo
        {
            public int BytesSent;
            public float TimeStamp;
        }

        public ServerCommandDispatchQueue(ICommandSerializer commandSerializer, INetworkServer networkServer, IJsonSerializer serializer, IGameConfig gameConfig)
        {
            _commandSerializer = commandSerializer;
            _networkServer = networkServer;
            _serializer = serializer;
            _gameConfig = gameConfig;
        }

        public void Initialize()
        {
            _gameConfig.OnChanged += HandleGameConfigChanged;
            
            HandleGameConfigChanged();
        }

        public void Dispose()
        {
            _gameConfig.OnChanged -= HandleGameConfigChanged;
        }

        /// <summary>
        /// Upon changing the game config, updates the _maxBatchedSizeInBytes
        /// </summary>
        void HandleGameConfigChanged()
        {
            // Config value is in KB, with a default of 10, so the default budget is 10 * 1024 =
            // 10240 bytes per second.
            var maxNetworkKbPerSecond = ((ISimpleGameConfig)_gameConfig).GetValue<int>("networking.maxKbSentPerSecond", 10);
            _shouldSendDataInIntervals = _networkServer.ShouldCompressMessages;
            // Throttling and splitting into recipient groups only happen when compression is on.
            // Otherwise the budget is effectively unlimited.
            _maxBatchedSizeInBytes = _shouldSendDataInIntervals
                ? 1024 * maxNetworkKbPerSecond
                : int.MaxValue;
        }

        /// <summary>
        /// Every frame, we send x amount of kb per second by batching up all messages in one network message per frame and only sending if there's bandwidth left to send to clients.
        /// We store a record of how many bytes was sent in the previous second, we continuously remove records that are over a second old to get the current BytesSent per second stat
        /// </summary>
        public void Tick()
        {
            SendMessagesInClientQueue();

            SendMessagesInServerClientQueue();

            if (_shouldSendDataInIntervals)
            {
                _bytesSentLastSecond = 0;

                float currentTime = Time.time;
                
                // Iterates backwards so RemoveAt does not skip the next entry. Expired records are
                // returned to the pool.
                for (int i = _bytesSentInfos.Count - 1; i >= 0; i--)
                {
                    var info = _bytesSentInfos[i];

                    if (currentTime - info.TimeStamp > _sendIntervalSeconds)
                    {
                        _bytesSentInfos.RemoveAt(i);
                        DespawnBytesSentInfo(info);
                    }
                    else
                    {
                        _bytesSentLastSecond += info.BytesSent;
                    }
                }
            }
        }

        public void QueueMessageToClients(ICommandResponse response, int[] clientIDs, bool sendToAll, ServerCommandAnalyzer serverCommandAnalyzer)
        {
            int profilingUniqueId;
            var networkMessage = CreateNetworkMessage(response, serverCommandAnalyzer, out profilingUniqueId);
            QueueMessageDefault(response, networkMessage, clientIDs, sendToAll);
            
            if (_isCommandStatisticsCollectionEnabled)
            {
                // Stopped only after the message is queued, so the profile covers serialization
                // and queuing but not the actual send.
                serverCommandAnalyzer.Stop(profilingUniqueId);
            }
        }

        public void EnableCommandStatisticsCollection(bool isEnabled)
        {
            _isCommandStatisticsCollectionEnabled = isEnabled;
        }

        void QueueMessageDefault(ICommandResponse response, NetworkMessage msg, int[] clientIDs, bool sendToAll)
        {
            Log(sendToAll ? $"Queuing Message to all clients: {msg.ToString()}" : $"Queuing Message to client(s) {string.Join(", ", clientIDs ?? Array.Empty<int>())}: {msg.ToString()}");

            if (_shouldSendDataInIntervals)
            {
                var clientIds = clientIDs;

                if (sendToAll)
                {
                    clientIds = _networkServer.connectedPlayerIds;
                }

                // The master client is removed from the recipient list and handled through the
                // server-client queue instead. When it was the only recipient, nothing goes to the
                // main queue.
                var isServerMasterClient = clientIds?.Contains(_networkServer.masterClientId) ?? false;
                
                if (clientIds != null && clientIds.Length > (isServerMasterClient ? 1 : 0))
                {
                    // When sendToAll is set, it is turned into an explicit id list with the flag
                    // false, so batching compares actual id arrays.
                    _messageQueue.Enqueue(new QueuedNetworkMessage(msg, false, isServerMasterClient && clientIds.Length != 0 ? clientIds.Where(x => x != _networkServer.masterClientId).ToArray() : clientIds, response));
                }

                // The server runs both client and server logic for the master client, so we queue the message in addition to sendin
                // it to the client in order for the response to then get executed on the server.
                if (isServerMasterClient)
                {
                    _serverClientQueue.Enqueue(new QueuedNetworkMessage(msg, false, new int[] { _networkServer.masterClientId }, response));
                }
            }
            else
            {
                // Without interval sending, sendToAll stays as a flag and the master client is not
                // split out.
                _messageQueue.Enqueue(new QueuedNetworkMessage(msg, sendToAll, clientIDs, response));
            }
        }

        private void Log(string message)
        {
            if (LavaNetSettings.EnableServerCommandProcessorVerboseLogging)
                UnityEngine.Debug.Log("<color=green>Server</color> CMD: " + message);
        }

        void SendMessagesInClientQueue()
        {
            // Waits until the transport has drained its outgoing queue before adding more.
            if (_networkServer.QueuedMessagesGoingOut > 0)
            {
                return;
            }

            // Uses the total computed at the end of the previous Tick, so the pause lasts until
            // enough records age past the window.
            if (_shouldSendDataInIntervals && _bytesSentLastSecond > _maxBatchedSizeInBytes)
            {
                if (!_sendingIsTemporarilyPaused)
                {
                    Log($"Pausing sending data for a second because we maxed out out limit per second ({_maxBatchedSizeInBytes} bytes). Bytes Sent Last Second: {_bytesSentLastSecond}");
                    _sendingIsTemporarilyPaused = true;
                }

                return;
            }

            _sendingIsTemporarilyPaused = false;

            BatchedNetworkMessageData currentBatchData = null;

            // Batch and send up all of these messages in one go, since the amount of data going out in a given frame can grow to higher than an actual frame otherwise
            while (_messageQueue.Count > 0 && _networkServer.QueuedMessagesGoingOut == 0 && _bytesSentLastSecond <= _maxBatchedSizeInBytes)
            {
                var currentMessage = _messageQueue.Dequeue();

                if (currentBatchData == null)
                {
                    currentBatchData = new BatchedNetworkMessageData(currentMessage.SendToAllClients, currentMessage.ToClientsId);
                }

                // Recipient arrays are compared in order, so the same ids listed in a different
                // order start a new batch.
                if (currentBatchData.HasSameRecipients(currentMessage.SendToAllClients, currentMessage.ToClientsId))
                {
                    currentBatchData.Messages.Add(currentMessage.Message);
                }
                else
                {
                    // If we're about to create a new batch but we in fact already have queued messages, send them upp first
                    if (currentBatchData.Messages.Count > 0)
                    {
                        SendBatchedNetworkMessages(currentBatchData);
                    }

                    // Create a new batch
                    currentBatchData = new BatchedNetworkMessageData(currentMessage.SendToAllClients, currentMessage.ToClientsId);
                    currentBatchData.Messages.Add(currentMessage.Message);
                }

                // We pack up everything going out in one network message per frame and stop if it exceeds the max batch size.
                // Reason being that we may send many commands and then at some point send a really big command, which at that point can be too big to send within a single frame,
                // so we only start a new batch when it's already too large as opposed to just when it is too large to stay within the max amount of kb per frame.
                // So we're allowed to go over the max batch size within one network message, since it will be batched alone in the next frame cycle (without receiving any other commands)
                if (currentBatchData.ApproximateByteSize > _maxBatchedSizeInBytes)
                {
                    Log($"Split up the batched data since the size exceeded the max batch size of {_maxBatchedSizeInBytes} bytes");
                    SendBatchedNetworkMessages(currentBatchData);
                    currentBatchData = null;
                }
            }

            if (currentBatchData != null && currentBatchData.Messages.Count > 0)
            {
                SendBatchedNetworkMessages(currentBatchData);
            }
        }

        private void SendBatchedNetworkMessages(BatchedNetworkMessageData batchedData)
        {
            var networkMessage = new NetworkMessage("cmds", "batchedmessages", System.Text.Encoding.UTF8.GetBytes(_serializer.ToJson(batchedData)), _networkServer.ShouldCompressMessages);
            Log($"Batched {batchedData.Messages.Count} commands and sent it as one to all clients.");

            // Each send adds to the second's total right away, which lets the loop condition stop
            // batching within the same Tick.
            SendNetworkMessage(networkMessage, "BatchedNetworkMessage", batchedData.SendToAll, batchedData.ToClients);

            if (_shouldSendDataInIntervals)
            {
                // Counts the approximate size, not the encoded JSON or compressed size actually
                // sent.
                var approximateByteSize = batchedData.ApproximateByteSize;
                _bytesSentInfos.Add(SpawnBytesSentInfo(approximateByteSize, Time.time));
                _bytesSentLastSecond += approximateByteSize;
            }
        }

        void SendMessagesInServerClientQueue()
        {
            while (_serverClientQueue.Count > 0)
            {
                var currentMessage = _serverClientQueue.Dequeue();

                SendQueuedNetworkMessage(currentMessage);
            }
        }

        void SendQueuedNetworkMessage(QueuedNetworkMessage currentMessage)
        {
            SendNetworkMessage(currentMessage.Message, _commandSerializer.GetIdentifier(currentMessage.Response.GetType()), currentMessage.SendToAllClients, currentMessage.ToClientsId);
        }

        void SendNetworkMessage(NetworkMessage message, string identifier, bool sendToAll, int[] toClientsId)
        {
            if (sendToAll)
            {
                Log("<color=green><b>-></b> Sending <b>Response</b></color> to all clients: <color=cyan>" + identifier + "</color>");
                _networkServer.SendAll(message);
            }
            else
            {
                // toClientsId must not be null here. With interval sending, a queued message
                // always has either the flag set or a non-empty list.
                Log($"<color=green><b>-></b> Sending <b>Response</b></color> to <b>{toClientsId.Length}</b> client(s): <color=cyan>{identifier}</color>");

                for (int i = 0; i < toClientsId.Length; i++)
                {
                    _networkServer.Send(toClientsId[i], message);
                }
            }
        }

        NetworkMessage CreateNetworkMessage(ICommandResponse response, ServerCommandAnalyzer serverCommandAnalyzer, out int analysisId)
        {
            var identifier = _commandSerializer.GetIdentifier(response.GetType());

            analysisId = _isCommandStatisticsCollectionEnabled ? serverCommandAnalyzer.Start(identifier + ".SerializeAndSend") : 0;
            
            var serializedResponse = _commandSerializer.SerializeResponse(response);
            
            if (_isCommandStatisticsCollectionEnabled)
            {
                serverCommandAnalyzer.AppendSizeInBytes(analysisId, System.Text.Encoding.UTF8.GetByteCount(serializedResponse));
            }
            
            var networkMessage = new NetworkMessage("cmd", identifier, System.Text.Encoding.UTF8.GetBytes(serializedResponse), _networkServer.ShouldCompressMessages);

            if (_isCommandStatisticsCollectionEnabled)
            {
                // Without compression, this repeats the uncompressed size, so the printed saving is
                // 0%.
                serverCommandAnalyzer.AppendCompressedSizeInBytes(analysisId, _networkServer.ShouldCompressMessages ? networkMessage.Data.Length : System.Text.Encoding.UTF8.GetByteCount(serializedResponse));
            }

            return networkMessage;
        }

        private BytesSentInfo SpawnBytesSentInfo(int bytesSent, float timeStamp)
        {
            BytesSentInfo result = null;

            if (_pooledBytesSentInfos.Count == 0)
            {
                result = new BytesSentInfo();
            }
            else
            {
                result = _pooledBytesSentInfos.Dequeue();
            }

            result.BytesSent = bytesSent;
            result.TimeStamp = timeStamp;
            
            return result;
        }

        private void DespawnBytesSentInfo(BytesSentInfo info)
        {
            _pooledBytesSentInfos.Enqueue(info);
        }
    }

    struct QueuedNetworkMessage
    {
        public NetworkMessage Message;
        public bool SendToAllClients;
        public int[] ToClientsId;

        /// <summary>
        /// We send the response (which is still in memory anyway thanks to networkmessage setting up the serialized data already),
        /// since we need to execute the response on the server anyway when during responses that are being sent to all, thus we get the identifier from the type within the response 
        /// </summary>
        public ICommandResponse Response;

        public QueuedNetworkMessage(NetworkMessage message, bool sendToAllClient, int[] toClientsId, ICommandResponse response)
        {
            // The response is kept so the sender can look up the type identifier when sending it.
            Message = message;
            SendToAllClients = sendToAllClient;
            ToClientsId = toClientsId;
            Response = response;
        }
    }
}
