/*
 * Network-free INetworkServer with exactly one client, id 0. Connect stores the connection to that
 * client and raises the early, then the regular, connected events for it. Dispose raises the
 * early, then the regular, disconnected events, disposes the connection and clears all handlers.
 * Both Send and SendAll pass the message through the same single connection.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.Networking.NoNet
{
    internal class NoNetServer : INetworkServer
    {
        public void Connect(INoNetConnection connection)
        {
            _connection = connection;
            // The early event is always raised before the regular one, here and in Dispose.
            onClientConnectedEarly?.Invoke(0);
            onClientConnected?.Invoke(0);
        }
        
        public Action<int> onClientConnectedEarly { get; set; }
        
        public Action<int> onClientDisconnectedEarly { get; set; }
        
        public int QueuedMessagesGoingOut => 0;
        
        public bool ShouldCompressMessages => false;
        
        public bool isActive => true;
        
        /// <summary>
        /// A new int[1] holds one zero, the single client id 0, matching masterClientId.
        /// </summary>
        public int[] connectedPlayerIds => new int[1];
        
        public int masterClientId => 0;
        
        public Action<int> onClientConnected { get; set; }
        
        public Action<int> onClientDisconnected { get; set; }
        
        public Action<int> onHostSwitched { get; set; }
        
        public Action<int, NetworkMessage> onMessageReceived { get; set; }
        
        /// <summary>
        /// playerId only appears in the log, since with one client there is no other destination.
        /// Connect must have run first, because the connection is used without a null check.
        /// </summary>
        public Async<AsyncNetworkResponse> Send(int playerId, NetworkMessage msg)
        {
            if (LavaNetSettings.EnableServerVerboseLogging)
            {
                Debug.Log($"NoNet Server: Send - ({playerId}) {msg.ToString()}");
            }
            return _connection.SendMessage(msg);
        }
        
        public Async<AsyncNetworkResponse> SendAll(NetworkMessage msg)
        {
            if (LavaNetSettings.EnableServerVerboseLogging)
            {
                Debug.Log($"NoNet Server: SendAll - " + msg.ToString());
            }
            return _connection.SendMessage(msg);
        }
        
        public void Dispose()
        {
            if (LavaNetSettings.EnableServerVerboseLogging)
            {
                Debug.Log($"NoNet Server: Dispose");
            }
            onClientDisconnectedEarly?.Invoke(0);
            onClientDisconnected?.Invoke(0);
            _connection?.Dispose();
            _connection = null;
            onClientConnected = null;
            onClientDisconnected = null;
            onHostSwitched = null;
            onMessageReceived = null;
            onClientConnectedEarly = null;
            onClientDisconnectedEarly = null;
        }
                
        private INoNetConnection _connection;
    }
}
