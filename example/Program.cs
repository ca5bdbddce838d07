using System;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Zenject;

// The game's part: a root container with the kernel's managers and a game config, then LavaNet.
var container = new DiContainer();
container.Bind<TickableManager>().AsSingle();
container.Bind<DisposableManager>().AsSingle();
container.Bind<IGameConfig>().To<SimpleGameConfig>().AsSingle();
LavaNetInstaller.Install(container);

var lavaNet = container.Resolve<ILavaNetManager>();

lavaNet.CreateLocalGame(0).Wait(response =>
{
    var game = response.value;
    Console.WriteLine($"Local game {game.gameCode}: created {response.success}, hosting {game.isHosting}, server teams {game.server.Teams.Count}");
});
