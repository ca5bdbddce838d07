/*
 * Bridges simple network messages to Message values. After Initialize subscribes to the network
 * client, each incoming identifier and payload is wrapped and raised through onMessageReceived.
 * Send unpacks a Message back into the client's SendSimple, and Dispose removes the subscription.
 */
using System;
using Zenject;

namespace Fennelia.Networking.Messages
{
    public class ClientMessageProcessor : IMessageProcessor, IInitializable, IDisposable
    {
        private readonly INetworkClient _networkClient;
        
        public ClientMessageProcessor(INetworkClient networkClient)
        {
            _networkClient = networkClient;
        }
        
        public void Initialize()
        {
            // Nothing is received until Zenject calls Initialize; the constructor does not
            // subscribe.
            _networkClient.onSimpleMessageReceived += HandleMessageReceived;
        }
        
        #region IMessageProcessor
        public Action<Message> onMessageReceived { get; set; }
        public void Send(Message message, int[] targets, bool reliable = false)
        {
            _networkClient.SendSimple(message.identifier, message.data, targets, reliable);
        }
        #endregion IMessageProcessor
        private void HandleMessageReceived(byte identifier, object data)
        {
            onMessageReceived?.Invoke(new Message(identifier, data));
        }
        
        public void Dispose()
        {
            _networkClient.onSimpleMessageReceived -= HandleMessageReceived;
        }
    }
    
}
