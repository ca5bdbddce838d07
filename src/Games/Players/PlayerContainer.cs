/*
 * Holds the synced player list and finds a player by client id with a linear scan, returning the
 * first match or null when none matches.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Networking.Games.Players
{
    [Serializable]
    internal class PlayerContainer
    {
        public Player Get(int clientID)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                if (player.ClientID == clientID)
                {
                    return player;
                }
            }
            return null;
        }

        public List<Player> Players = new List<Player>();
    }
}
