/*
 * Holds the lobby id and the custom properties expected of a game to join. The version is stored
 * under the same key that CreateGameSettings.SetApplicationVersion uses.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Networking
{
    [Serializable]
    public class JoinRandomGameSettings
    {
        public string UniqueLobbyId;
        
        public Dictionary<string, object> ExpectedCustomProperties = new Dictionary<string, object>();

        public void SetApplicationVersion(string version)
        {
            ExpectedCustomProperties["av"] = version;
        }
    }
}
