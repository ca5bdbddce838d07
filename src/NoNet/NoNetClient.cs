/*
 * Network-free INetworkClient that reports itself as player 0 and master client. It forwards full
 * messages to the connection given to Connect. Simple messages are delivered straight back to its
 * own onSimpleMessageReceived instead of being sent anywhere.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.NoNet
{
    internal class NoNetClient : INetworkClient
    {
        [Inject]
        public NoNetClient()
        {
        }
        
        public void Connect(INoNetConnection connection)
        {
            // Must happen before Send, which dereferences the connection without a null check;
            // NoNetGame does this in its constructor.
            _connection = connection;
        }
        
        #region INetworkClient
        
        public int localPlayerId => 0;
        
        public bool isMasterClient => true;
        
        public Action<string> onDisconnected { get; set; }
        
        public Action<INetworkPlayer> OnHostSwitched { get; set; }
        
        public Action<NetworkMessage> onMessageReceived { get; set; }
        
        public Action<byte, object> onSimpleMessageReceived { get; set; }
        
        public bool ShouldCompressMessages => false;
        
        private INoNetConnection _connection;
        
        public Async<AsyncNetworkResponse> Send(NetworkMessage msg)
        {
            if (LavaNetSettings.EnableClientVerboseLogging)
            {
                Debug.Log("NoNet Client: Send - " + msg.ToString());
            }
            return _connection.SendMessage(msg);
        }
        
        public void SendSimple(byte identifier, object data, int[] targets, bool reliable = false)
        {
            // targets and reliable are ignored: the message is raised locally at once, so a
            // ClientMessageProcessor on this client receives its own sends.
            onSimpleMessageReceived?.Invoke(identifier, data);
        }
        
        public int RoundTripTime => 0;
        
        public int TotalSentKiloBytes => 0;
        
        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
            onDisconnected = null;
            OnHostSwitched = null;
            onMessageReceived = null;
            if (LavaNetSettings.EnableClientVerboseLogging)
            {
                Debug.Log("NoNet Client: Dispose");
            }
        }
        #endregion
    }
    
}
