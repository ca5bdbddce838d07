using Zenject;

namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Zenject factory taking the network game and whether it is online.
    /// </summary>
    internal class GameFactory : PlaceholderFactory<INetworkGame, bool, Game>
    {
        [Inject]
        public GameFactory() {}
    }
}
