/*
 * Builds the dependency-injection context for one game client. Create hands the context manager a
 * new Installer carrying the game and its network client. The Installer binds those two as single
 * instances, installs the client commands, and binds Client along with the player, team and
 * message managers. Last, an optional extra installer can add or extend bindings.
 */
using Fennelia.Networking.Commands;
using Fennelia.Networking.Containment;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;
using Fennelia.Networking.Messages;
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class ClientContextCustomFactory : IFactory<IGame, INetworkClient, IContext>
    {
        [Inject]
        public ClientContextCustomFactory(DiContainer container, IContextManager contextManager, [Inject(Id = "isEditor")] bool isEditor,  [InjectOptional] IClientContextInstaller clientInstaller)
        {
            _container = container;
            _contextManager = contextManager;
            _isEditor = isEditor;
            _clientInstaller = clientInstaller;
        }
        
        public IContext Create(IGame game, INetworkClient networkClient)
        {
            // Each call builds a new Installer, so each context is given the game and network
            // client passed to that call.
            return _contextManager.InstallContext("Client Context", new Installer(game, networkClient, _clientInstaller), _container, _isEditor);
        }
        
        private class Installer : IContextInstaller
        {
            public Installer(IGame game, INetworkClient networkClient, IContextInstaller installer)
            {
                _game = game;
                _networkClient = networkClient;
                _installer = installer;
            }
            
            public void Install(DiContainer container, bool isEditor)
            {
                // Binding these instances lets anything in this context that asks for IGame or
                // INetworkClient, such as ClientMessageProcessor's constructor, receive the
                // objects passed to Create.
                container.BindInstance(_game).AsSingle();
                container.BindInstance(_networkClient).AsSingle();

                CommandInstaller.InstallClient(container, isEditor);
                
                container.BindInterfacesAndSelfTo<Client>().AsSingle();
                
                // An execution order of -100 makes Zenject initialize these three managers ahead
                // of initializables left at the default order of 0.
                container.BindInitializableExecutionOrder<ClientPlayerManager>(-100);
                container.BindInterfacesAndSelfTo<ClientPlayerManager>().AsSingle();

                container.BindInitializableExecutionOrder<ClientTeamManager>(-100);
                container.BindInterfacesAndSelfTo<ClientTeamManager>().AsSingle();
                
                container.BindInitializableExecutionOrder<ClientMessageProcessor>(-100);
                container.BindInterfacesAndSelfTo<ClientMessageProcessor>().AsSingle();
                
                // The extra installer is injected as optional, so it is null when nothing binds
                // it; it runs last so it can build on everything above.
                if (_installer != null)
                {
                    _installer.Install(container, isEditor);
                }
            }
            
            private IGame _game;
            private IContextInstaller _installer;
            private INetworkClient _networkClient;
        }
        
        private DiContainer _container;
        private IContextManager _contextManager;
        private bool _isEditor;
        private IClientContextInstaller _clientInstaller;
    }
}
