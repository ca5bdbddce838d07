using System;
using Example;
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
var tickables = container.Resolve<TickableManager>();

// The frame loop: the engine's clock, the kernel's ticks, then the game runs the client's queue.
void Frame(IGame game)
{
    UnityEngine.Time.deltaTime = 1f / 60;
    UnityEngine.Time.time += UnityEngine.Time.deltaTime;
    tickables.Update();
    tickables.LateUpdate();
    while (game.client.Commands.QueueCount > 0)
    {
        game.client.Commands.ProcessQueue();
    }
}

lavaNet.CreateLocalGame(0).Wait(response =>
{
    var game = response.value;
    Console.WriteLine($"Local game {game.gameCode}: created {response.success}, hosting {game.isHosting}, server teams {game.server.Teams.Count}, client teams {game.client.Teams.Count}");

    var client = game.client;
    client.Players.Setup("Alice", 0).Wait(code =>
        Console.WriteLine($"Player setup: {code}, roster: {string.Join(", ", Array.ConvertAll(client.Players.All, p => $"{p.ClientID}:{p.Name}"))}"));

    client.Teams.Join(2).Wait(code => Console.WriteLine($"Join team 2: {code}"));
    client.Teams.SetPassword(2, "secret").Wait(code => Console.WriteLine($"Set password on team 2: {code}, protected {client.Teams.Get(2).IsPasswordProtected}"));
    client.Teams.Leave(2).Wait(code => Console.WriteLine($"Leave team 2: {code}"));
    client.Teams.Join(2, "wrong").Wait(code => Console.WriteLine($"Join team 2 with a wrong password: {code}"));
    client.Teams.Join(2, "secret").Wait(code => Console.WriteLine($"Join team 2 with its password: {code}, joined {string.Join(", ", Array.ConvertAll(client.Teams.Joined, t => t.TeamID))}"));

    SayCommand.Executor.Executed = said => Console.WriteLine($"Command executed on the client: client {said.fromClient} says \"{said.text}\"");
    client.Commands.SendRequest(new SayCommand.Request { text = "hello" });
    Console.WriteLine($"Command sent; queued on the client before the tick: {client.Commands.QueueCount}");
    Frame(game);
});
