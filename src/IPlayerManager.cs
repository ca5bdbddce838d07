/*
 * Player list shared by client and server: all players, lookup by client ID, count and the local
 * player, with callbacks for changes, connections, disconnections and host switches.
 */
using System;

namespace Fennelia.Networking
{
    public interface IPlayerManager
    {
        public Action OnChanged { get; set; }
        public Action<IPlayer> OnPlayerConnected { get; set; }
        public Action<IPlayer> OnPlayerDisconnected { get; set; }
        public Action<IPlayer> OnHostSwitched { get; set; }

        public  IPlayer[] All { get; }
        public  IPlayer Get(int clientID);
        public  int Count { get; }
        public IPlayer LocalPlayer { get; }
    }
}
