using Zenject;

namespace Fennelia.Networking.Games
{
    /// <summary>
    /// Zenject factory that creates the server context for a game and network server.
    /// </summary>
    internal class ServerContextFactory : PlaceholderFactory<IGame, INetworkServer, IContext>
    {
        [Inject]
        public ServerContextFactory() {}
    }
}
