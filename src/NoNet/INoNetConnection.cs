/*
 * Internal disposable connection that sends a NetworkMessage and returns an asynchronous response.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking.NoNet
{
    internal interface INoNetConnection : IDisposable
    {
        Async<AsyncNetworkResponse> SendMessage(NetworkMessage msg);
    }
}
