using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Utilities;
using Zenject;

namespace LavaNet.Tests
{
    /// <summary>
    /// The game's part, as the example does it: a root container with the kernel's managers and a
    /// game config, LavaNet installed into it.
    /// </summary>
    internal class Root
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly SimpleGameConfig Config = new SimpleGameConfig();

        public Root(bool enableCompression = true)
        {
            Container.Bind<TickableManager>().AsSingle();
            Container.Bind<DisposableManager>().AsSingle();
            Container.Bind<IGameConfig>().FromInstance(Config);
            LavaNetInstaller.Install(Container, enableCompression);
        }

        public ILavaNetManager LavaNet => Container.Resolve<ILavaNetManager>();

        public IGame CreateLocalGame()
        {
            IGame game = null;
            LavaNet.CreateLocalGame(0).Wait(response => game = response.value);
            return game;
        }

        public void Tick(int frames = 1, float deltaTime = 0.1f)
        {
            for (int i = 0; i < frames; i++)
            {
                UnityEngine.Time.deltaTime = deltaTime;
                UnityEngine.Time.time += deltaTime;
                Container.Resolve<TickableManager>().Update();
                Container.Resolve<TickableManager>().LateUpdate();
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
