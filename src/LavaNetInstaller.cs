/*
 * Registers the networking services in a Zenject container. It binds the two flags as bool
 * instances with ids, the manager and the context manager as singletons, a Deflate compression
 * utility under a fixed id, and factories for games and for server and client contexts.
 */
using Fennelia.Networking.Commands;
using Fennelia.Networking.Containment;
using Fennelia.Networking.Games;
using Fennelia.Utilities;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// Use this to install the entire LavaNet system in your container
    /// </summary>
    public static class LavaNetInstaller
    {
        /// <summary>
        /// Injection id of the compression utility binding; anything injecting it must use this
        /// same id.
        /// </summary>
        public const string NetworkCompressionID = "networkCompression";

        public static void Install(DiContainer container, bool enableCompression = true, bool isEditor = false)
        {
            // The flags are bound by id, so that injections of these bools can be told apart.
            container.BindInstance(isEditor).WithId("isEditor").WithConcreteId("isEditor");
            container.BindInstance(enableCompression).WithId("enableCompression").WithConcreteId("enableCompression");
            container.BindInterfacesAndSelfTo<LavaNetManager>().AsSingle();
            container.BindInterfacesAndSelfTo<ContextManager>().AsSingle();
            
            container.Bind<ICompressionUtility>().WithId(NetworkCompressionID).To<DeflateCompressionUtility>().AsCached();
            
            container.BindFactory<INetworkGame, bool, Game, GameFactory>();
            container.BindFactory<IGame, INetworkServer, IContext, ServerContextFactory>().FromFactory<ServerContextCustomFactory>();
            container.BindFactory<IGame, INetworkClient, IContext, ClientContextFactory>().FromFactory<ClientContextCustomFactory>();
            
            // A serializer bound before Install runs is kept; the Unity JSON serializer is only
            // bound when none exists.
            if (!container.HasBinding<IJsonSerializer>())
            {
                container.Bind<IJsonSerializer>().To<UnityJsonSerializer>().AsSingle();
            }
        }
    }
}
