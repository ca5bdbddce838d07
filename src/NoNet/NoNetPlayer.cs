/*
 * Network-free INetworkPlayer for the one local player: it reports id 0 and user id "0", and
 * counts as local, server and active. Its property store works like NoNetGame's: SetProperty adds
 * or overwrites, then raises onUpdated followed by onPropertiesUpdated with the key.
 * RemoveProperty fails with InvalidOperation for a missing key. Both return already-completed
 * results.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.Networking.NoNet
{
    internal class NoNetPlayer : INetworkPlayer
    {
        public int id => 0;
        
        /// <summary>
        /// Formats id, so it is always "0".
        /// </summary>
        public string userID => $"{id}";
        
        public string name => "NoNetPlayer";
        
        public bool isLocal => true;
        
        public bool isServer => true;
        
        public bool isActive => true;
        
        public Dictionary<string, object> properties { get; } = new Dictionary<string, object>();
        
        public Action onUpdated { get; set; }
        public Action<string[]> onPropertiesUpdated { get; set; }
        public Async<AsyncNetworkResponse> SetProperty(string key, object value)
        {
            if (properties.ContainsKey(key))
            {
                properties[key] = value;
            }
            else
            {
                properties.Add(key, value);
            }
            onUpdated?.Invoke();
            onPropertiesUpdated?.Invoke(new string[] { key });
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(true, NetworkError.Unknown));
        }
        public Async<AsyncNetworkResponse> RemoveProperty(string key)
        {
            if (!properties.ContainsKey(key))
            {
                // A missing key returns failure without touching the dictionary or raising events.
                return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(false, NetworkError.InvalidOperation));
            }
            properties.Remove(key);
            onUpdated?.Invoke();
            onPropertiesUpdated?.Invoke(new string[] { key });
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(true, NetworkError.Unknown));
        }
        public void Dispose()
        {
            onUpdated = null;
            onPropertiesUpdated = null;
            properties?.Clear();
       }
    }
}
