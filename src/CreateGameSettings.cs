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
            // Each setter uses Dictionary.Add, so calling it twice throws ArgumentException for
            // the duplicate key.
            CustomProperties.Add("gn", gameName);
        }

        public void SetIsInviteOnly(bool isInviteOnly)
        {
            CustomProperties.Add("ivo", isInviteOnly);
        }

        public void SetPlatformName(string platformName)
        {
            CustomProperties.Add("pn", platformName);
        }

        public void SetApplicationVersion(string version)
        {
            // Joining checks this value against Application.version, so it should be set to the
            // creator's version.
            CustomProperties.Add("av", version);
        }

        public void SetGameType(byte gameType)
        {
            CustomProperties.Add("gt", gameType);
        }

        public void SetCrossplayRealm(byte realm)
        {
            CustomProperties.Add("cr", realm);
        }
    }
}
