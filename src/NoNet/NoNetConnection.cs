/*
 * In-process connections for local games with no network. Sending a message calls the other side's
 * onMessageReceived handler directly and returns an already completed result. After Dispose the
 * target reference is null, so a send delivers nothing and reports failure with UnknownGame.
 * Creation and disposal are logged only when the matching verbose switch is on.
 */
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.Networking.NoNet
{
    internal class NoNetConnectionToServer : INoNetConnection
    {
        private NoNetServer _server;

        public NoNetConnectionToServer(NoNetServer server)
        {
            _server = server;
            
            if (LavaNetSettings.EnableClientVerboseLogging)
            {
                Debug.Log("Local connection to server established");
            }
        }
        
        public Async<AsyncNetworkResponse> SendMessage(NetworkMessage msg)
        {
            // The server handler receives 0 as its first argument for every local message.
            _server?.onMessageReceived?.Invoke(0, msg);
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(_server != null, error: _server != null ? NetworkError.Succcess : NetworkError.UnknownGame));
        }

        public void Dispose()
        {
            _server = null;
            
            if (LavaNetSettings.EnableClientVerboseLogging)
            {
                Debug.Log("Local connection to server disposed");
            }
        }
    }
    
    internal class NoNetConnectionToClient : INoNetConnection
    {
        private NoNetClient _client;

        public NoNetConnectionToClient(NoNetClient client)
        {
            _client = client;
            
            if (LavaNetSettings.EnableServerVerboseLogging)
            {
                Debug.Log("Local connection to client established");
            }
        }

        public Async<AsyncNetworkResponse> SendMessage(NetworkMessage msg)
        {
            // Delivery is synchronous: the client handler runs before SendMessage returns.
            _client?.onMessageReceived?.Invoke(msg);
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(_client != null, error: _client != null ? NetworkError.Succcess : NetworkError.UnknownGame));
        }

        public void Dispose()
        {
            _client = null;

            if (LavaNetSettings.EnableServerVerboseLogging)
            {
                Debug.Log("Local connection to client disposed");
            }
        }
    }
}
