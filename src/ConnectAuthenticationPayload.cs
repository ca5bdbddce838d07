/*
 * Carries a user's authentication data for connecting. Disposing it disposes the optional token it
 * holds, and does nothing when no token was set.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Networking
{
    public struct ConnectAuthenticationPayload : IDisposable
    {
        public ConnectAuthenticationType Type;
        public string UserId;
        public Dictionary<string, string> AuthParameters;
        public byte[] AuthPostDataBytes;
        public IDisposable DisposableToken;

        public void Dispose()
        {
            DisposableToken?.Dispose();
        }
    }
}
