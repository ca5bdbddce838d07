/*
 * Simulates a single-player game session with no network. The constructor gives it a random
 * 12-character id and creates a server and a client wired to each other through connection
 * objects, plus one local player. Player and connection queries report that one player, with id 0,
 * as the connected master. Custom properties live in a local dictionary. Leave, SetProperty and
 * RemoveProperty raise their events synchronously and return already-completed results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.Networking.NoNet
{
    /// <summary>
    /// A fake network game used while testing. Simulates games without the need for a network.
    /// </summary>
    internal class NoNetGame : INetworkGame
    {
        public string gameName { get; set; } = "NoNet Game";
        public string platformName { get; set; } = "NoNetPlatform";
        public bool isVisible { get; set; } = true;
        public bool isOpen { get; set; } = true;
        public int maxPlayers { get; set; } = 8;
        public Dictionary<string, object> properties { get; } = new Dictionary<string, object>();
        static NoNetGame()
        {
            _random = new System.Random();
            // 36 symbols, digits then capital letters; the Random is static, so all instances
            // share it.
            _charsForShortCode = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        }
        public NoNetGame(byte gameType)
        {
            _gameId = GetShortId(12);
            _server = new NoNetServer();
            _client = new NoNetClient();
            // Each side gets a connection object built around the opposite side.
            _server.Connect(new NoNetConnectionToClient(_client));
            _client.Connect(new NoNetConnectionToServer(_server));
            _player = new NoNetPlayer();
            _gameType = gameType;
        }
        public Action<string, string> onDisconnected { get; set; }
        public Action onUpdated { get; set; }
        public Action<INetworkPlayer> onPlayerJoined { get; set; }
        public Action<INetworkPlayer> onPlayerLeft { get; set; }
        public Action<INetworkPlayer> onHostChanged { get; set; }
        public string gameId => _gameId;
        public byte gameType => _gameType;
        public byte crossplayRealm { get; set; }
        public string psSessionID { get; set; }
        public NetworkRegion region => NetworkRegion.NotApplicable;
        public void LogActivity(string activity)
        {
            // Do nothing.
        }
        public string[] GetActivityLog()
        {
            return Array.Empty<string>();
        }
        public string ApplicationVersion => Application.version;
        public INetworkClient client => _client;
        public INetworkServer server => _server;
        /// <summary>
        /// Fixed at 1 to match players and the single local player.
        /// </summary>
        public int playerCount => 1;
        public INetworkPlayer localPlayer => _player;
        /// <summary>
        /// A new one-element array on every read, always holding the same NoNetPlayer.
        /// </summary>
        public INetworkPlayer[] players => new INetworkPlayer[] { _player };
        public int masterClientId => 0;
        public bool isConnected => true;
        public bool isInviteOnly { get; set; }
        public int averageEloRating => 0;
        public Async<AsyncNetworkResponse> Leave()
        {
            // Raised synchronously with empty cause and message before returning; the returned
            // result is already complete and reports success.
            onDisconnected?.Invoke(string.Empty, string.Empty);
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(true, NetworkError.Unknown));
        }
        public Action<string[]> onPropertiesUpdated { get; set; }
        public Async<AsyncNetworkResponse> SetProperty(string key, object value)
        {
            // Adds or overwrites, then raises onUpdated followed by onPropertiesUpdated carrying
            // just this key, e.g. SetProperty("mode", 2) raises with ["mode"].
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
            // Removing a missing key fails with InvalidOperation and raises no events.
            if (!properties.ContainsKey(key))
            {
                 return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(false, NetworkError.InvalidOperation));
            }
            properties.Remove(key);
            onUpdated?.Invoke();
            onPropertiesUpdated?.Invoke(new string[] { key });
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse(true, NetworkError.Unknown));
        }
        public void Dispose()
        {
            // Disposing the server raises its client-0 disconnect events before the client and
            // these handlers are cleared.
            _server?.Dispose();
            _client?.Dispose();
            onDisconnected = null;
            onUpdated = null;
            onPlayerJoined = null;
            onPlayerLeft = null;
            onHostChanged = null;
            onPropertiesUpdated = null;
        }
        private static string GetShortId(int length)
        {
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; ++i)
                sb.Append(_charsForShortCode[_random.Next(_charsForShortCode.Length)]);
            return sb.ToString();
        }
    
        private readonly string _gameId;
        private readonly NoNetServer _server;
        private readonly NoNetClient _client;
        private readonly NoNetPlayer _player;
        private readonly byte _gameType;
        private static System.Random _random;
        private static readonly char[] _charsForShortCode;
    }
    
}
