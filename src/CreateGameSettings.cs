/*
 * Describes a lobby game to create: lobby id, name, visibility, whether it is open, and a bag of
 * custom properties. Each setter stores its value under a fixed short key in CustomProperties and
 * overwrites any earlier value. JoinRandomGameSettings writes the application version under the
 * same key as SetApplicationVersion here.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Networking
{
    [Serializable]
    public class CreateGameSettings
    {
        public string UniqueLobbyId;
        public string LobbyName;
        public bool IsVisible = true;
        public bool IsOpen = true;

        public Dictionary<string, object> CustomProperties = new Dictionary<string, object>();

        public void SetGameName(string gameName)
        {
            CustomProperties["gn"] = gameName;
        }

        public void SetIsInviteOnly(bool isInviteOnly)
        {
            CustomProperties["ivo"] = isInviteOnly;
        }

        public void SetPlatformName(string platformName)
        {
            CustomProperties["pn"] = platformName;
        }

        public void SetApplicationVersion(string version)
        {
            CustomProperties["av"] = version;
        }

        public void SetGameType(byte gameType)
        {
            CustomProperties["gt"] = gameType;
        }

        public void SetCrossplayRealm(byte realm)
        {
            CustomProperties["cr"] = realm;
        }
    }
}
