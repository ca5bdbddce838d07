/*
 * Creates a server-side dependency context for a given game and network server. Create wraps both
 * in an Installer and hands it to the context manager under the name "Server Context", along with
 * the factory's own container and editor flag. When the context is installed, the game and server
 * are bound as singletons, then the server command set, Server, player manager and team manager,
 * and finally any optional extra installer.
 */
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class ServerContextCustomFactory : IFactory<IGame, INetworkServer, IContext>
    {
        private DiContainer _container;
        private Containment.IContextManager _contextManager;
        private bool _isEditor;
        private IServerContextInstaller _serverInstaller;

        /// <summary>
        /// Carries the game, server and optional extra installer into the new context's container.
        /// </summary>
        private class Installer : Containment.IContextInstaller
        {
            private IGame _game;
            private Containment.IContextInstaller _installer;
            private INetworkServer _networkServer;

            public Installer(IGame game, INetworkServer networkServer, Containment.IContextInstaller installer)
            {
                _game = game;
                _networkServer = networkServer;
                _installer = installer;
            }

            public void Install(DiContainer container, bool isEditor)
            {
                container.BindInstance(_game).AsSingle();
                container.BindInstance(_networkServer).AsSingle();

                Commands.CommandInstaller.InstallServer(container, isEditor);
                container.BindInterfacesAndSelfTo<Server>().AsSingle();
                container.BindInterfacesAndSelfTo<Players.ServerPlayerManager>().AsSingle();
                container.BindInterfacesAndSelfTo<Teams.ServerTeamManager>().AsSingle();

                // The extra installer is null when no IServerContextInstaller was bound, since
                // that injection is optional; otherwise it runs after the built-in bindings.
                if (_installer != null)
                {
                    _installer.Install(container, isEditor);
                }
            }
        }

        [Zenject.Inject]
        public ServerContextCustomFactory(DiContainer container, Containment.IContextManager contextManager, [Inject(Id = "isEditor")] bool isEditor, [Inject(Optional = true)] IServerContextInstaller serverInstaller)
        {
            _container = container;
            _contextManager = contextManager;
            _isEditor = isEditor;
            _serverInstaller = serverInstaller;
        }

        public IContext Create(IGame game, INetworkServer networkServer)
        {
            // Each call builds a new Installer, so every context gets its own game and server
            // bindings.
            return _contextManager.InstallContext("Server Context", new Installer(game, networkServer, _serverInstaller), _container, _isEditor);
        }
    }
}
