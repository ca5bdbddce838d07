/*
 * Zenject placeholder factory turning a game and network client into a client context.
 */
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class ClientContextFactory : PlaceholderFactory<IGame, INetworkClient, IContext>
    {
        [Inject]
        public ClientContextFactory() {}
    }
}
