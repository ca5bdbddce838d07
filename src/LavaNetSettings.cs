/*
 * Process-wide verbose logging switches for the client, the server and their command processors,
 * kept in a static dictionary under fixed keys. A switch that was never set reads false, and
 * setting one overwrites its entry. Nothing is stored outside this dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Networking
{
    public static class LavaNetSettings
    {
        private const string ClientVerboseKey = "ClientVerbose";
        private const string ServerVerboseKey = "ServerVerbose";
        private const string ClientCommandProcessorVerboseKey = "ClientCommandProcessorVerbose";
        private const string ServerCommandProcessorVerboseKey = "ServerCommandProcessorVerbose";

        /// <summary>
        /// Holds only the switches that have been set; a missing key means the default.
        /// </summary>
        private static readonly Dictionary<string, bool> _values = new Dictionary<string, bool>();

        private static bool TryGet(string key, bool defaultValue = false)
        {
            // Falls back to defaultValue, which is false for every property here, when the key was
            // never set.
            return _values.TryGetValue(key, out var value) ? value : defaultValue;
        }
        
        private static void TrySet(string key, bool value)
        {
            _values[key] = value;
        }
        
        public static bool EnableClientVerboseLogging
        {
            get => TryGet(ClientVerboseKey);
            set => TrySet(ClientVerboseKey, value);
        }
        
        public static bool EnableServerVerboseLogging
        {
            get => TryGet(ServerVerboseKey);
            set => TrySet(ServerVerboseKey, value);
        }
        
        public static bool EnableClientCommandProcessorVerboseLogging
        {
            get => TryGet(ClientCommandProcessorVerboseKey);
            set => TrySet(ClientCommandProcessorVerboseKey, value);
        }
        
        public static bool EnableServerCommandProcessorVerboseLogging
        {
            get => TryGet(ServerCommandProcessorVerboseKey);
            set => TrySet(ServerCommandProcessorVerboseKey, value);
        }
    }
}
