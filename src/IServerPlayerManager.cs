/*
 * Server player manager that adds kicking by client ID and refreshing from player data.
 */
using Fennelia.Networking.Games.Players;

namespace Fennelia.Networking
{
    public interface IServerPlayerManager : IPlayerManager
    {
        public void Kick(int clientID);
        public void RefreshPlayerData(Player[] playerData);
    }
}
