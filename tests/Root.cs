using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Photon;
using Fennelia.Utilities;
using Zenject;

namespace LavaNet.Tests
{
    /// <summary>
    /// The game's part for one peer, as the example does it: a root container with the kernel's
    /// managers and a game config, LavaNet installed into it and, online, the game's network
    /// layer on a shared cloud.
    /// </summary>
    internal class Root
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly SimpleGameConfig Config = new SimpleGameConfig();

        public Root(PhotonCloud cloud = null)
        {
            Container.Bind<TickableManager>().AsSingle();
            Container.Bind<DisposableManager>().AsSingle();
            Container.Bind<IGameConfig>().FromInstance(Config);
            LavaNetInstaller.Install(Container);
            if (cloud != null)
            {
                Container.BindInstance(cloud);
                Container.BindInterfacesAndSelfTo<PhotonNetworkManager>().AsSingle();
            }
        }

        public ILavaNetManager LavaNet => Container.Resolve<ILavaNetManager>();
        public IGame Game => LavaNet.currentGame;

        public IGame CreateLocalGame() => Result(LavaNet.CreateLocalGame(0)).value;

        public Root Connect(string userId, NetworkRegion region = NetworkRegion.Europe)
        {
            LavaNet.ConnectOnline(userId, "Nick " + userId, region, default);
            Tick();
            return this;
        }

        public static CreateGameSettings Settings(string name = "Game", string version = null)
        {
            var settings = new CreateGameSettings();
            settings.SetGameName(name);
            settings.SetApplicationVersion(version ?? UnityEngine.Application.version);
            return settings;
        }

        public IGame Host(CreateGameSettings settings = null) => Result(LavaNet.CreateOnlineGame(settings ?? Settings())).value;

        /// <summary>
        /// The joiner's game is set up at once; the host hears of it on the joiner's tick.
        /// </summary>
        public AsyncNetworkResponse<IGame> Join(string gameCode)
        {
            var async = LavaNet.JoinOnlineGame(gameCode);
            Tick();
            return Result(async);
        }

        /// <summary>
        /// A host and a guest in one online game.
        /// </summary>
        public static (Root host, Root guest) OnlineGame(System.Action<DiContainer> hostBindings = null)
        {
            var cloud = new PhotonCloud();
            var host = new Root(cloud);
            hostBindings?.Invoke(host.Container);
            host.Connect("host").Host();
            var guest = new Root(cloud).Connect("guest");
            guest.Join(host.Game.gameCode);
            return (host, guest);
        }

        public void Tick(int frames = 1, float deltaTime = 0.1f) => TickAll(new[] { this }, frames, deltaTime);

        /// <summary>
        /// Frames of the host's loop: the engine's clock moves, then each peer's kernel ticks.
        /// </summary>
        public static void TickAll(Root[] roots, int frames = 1, float deltaTime = 0.1f)
        {
            for (int i = 0; i < frames; i++)
            {
                UnityEngine.Time.deltaTime = deltaTime;
                UnityEngine.Time.time += deltaTime;
                foreach (var root in roots)
                {
                    root.Container.Resolve<TickableManager>().Update();
                    root.Container.Resolve<TickableManager>().LateUpdate();
                }
            }
        }

        public static T Result<T>(Async<T> async)
        {
            T result = default;
            async.Wait(value => result = value);
            return result;
        }
    }
}
