/*
 * Walks through the library from the console: one container per peer, a local game driven through
 * player setup, team joins with passwords and a SayCommand, then two peers on one PhotonCloud
 * creating, listing and joining an online game and sending a command. Results are observed through
 * Wait callbacks, and client command queues are drained only inside Frame, which also sets the
 * engine clock and ticks each peer. Every peer's DisposableManager runs at the end.
 */
using System;
using System.Linq;
using Example;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Photon;
using Zenject;

// The game's part, once for each peer: a root container with the kernel's managers and a game
// config, LavaNet installed, and (online) the game's network layer on the shared cloud.
DiContainer Peer(PhotonCloud cloud = null)
{
    // Each peer has its own root container, so peers share nothing except what is bound into both,
    // here the one PhotonCloud instance.
    var container = new DiContainer();
    container.Bind<TickableManager>().AsSingle();
    container.Bind<DisposableManager>().AsSingle();
    container.Bind<IGameConfig>().To<SimpleGameConfig>().AsSingle();
    LavaNetInstaller.Install(container);
    // Without a cloud no PhotonNetworkManager is bound, which is what leaves the local peer
    // offline.
    if (cloud != null)
    {
        container.BindInstance(cloud);
        // Binding its interfaces as well lets anything that asks for one of them get this single
        // manager.
        container.BindInterfacesAndSelfTo<PhotonNetworkManager>().AsSingle();
    }
    return container;
}

// The frame loop: the engine's clock, each peer's kernel ticks, then each game runs its client's queue.
void Frame(params DiContainer[] peers)
{
    // A fixed step of 1/60 s that adds up across calls: after three frames time reads about 0.05.
    UnityEngine.Time.deltaTime = 1f / 60;
    UnityEngine.Time.time += UnityEngine.Time.deltaTime;
    foreach (var peer in peers)
    {
        // All peers tick, Update then LateUpdate, before any queue is drained, so whatever a tick
        // queues is processed in the same frame.
        peer.Resolve<TickableManager>().Update();
        peer.Resolve<TickableManager>().LateUpdate();
    }
    // Peers without a current game are skipped; ProcessQueue is called until QueueCount reaches
    // zero, so items added while processing are handled this frame too.
    foreach (var game in peers.Select(peer => peer.Resolve<ILavaNetManager>().currentGame).Where(game => game != null))
    {
        while (game.client.Commands.QueueCount > 0)
        {
            game.client.Commands.ProcessQueue();
        }
    }
}

string Roster(IGame game) => string.Join(", ", game.client.Players.All.Select(p => $"{p.ClientID}:{p.Name}"));

// A local game
var local = Peer();
local.Resolve<ILavaNetManager>().CreateLocalGame(0).Wait(response =>
{
    var game = response.value;
    Console.WriteLine($"Local game {game.gameCode}: created {response.success}, hosting {game.isHosting}, server teams {game.server.Teams.Count}, client teams {game.client.Teams.Count}");

    var client = game.client;
    client.Players.Setup("Alice", 0).Wait(code => Console.WriteLine($"Player setup: {code}, roster: {Roster(game)}"));

    client.Teams.Join(2).Wait(code => Console.WriteLine($"Join team 2: {code}"));
    client.Teams.SetPassword(2, "secret").Wait(code => Console.WriteLine($"Set password on team 2: {code}, protected {client.Teams.Get(2).IsPasswordProtected}"));
    client.Teams.Leave(2).Wait(code => Console.WriteLine($"Leave team 2: {code}"));
    // Leaving after setting the password lets the next two joins test it, first with a wrong
    // password and then with the right one.
    client.Teams.Join(2, "wrong").Wait(code => Console.WriteLine($"Join team 2 with a wrong password: {code}"));
    client.Teams.Join(2, "secret").Wait(code => Console.WriteLine($"Join team 2 with its password: {code}, joined {string.Join(", ", client.Teams.Joined.Select(t => t.TeamID))}"));

    // The hook is static, so it is set before the request is sent and before Frame processes the
    // queue.
    SayCommand.Executor.Executed = (said, _) => Console.WriteLine($"Command executed on the client: client {said.fromClient} says \"{said.text}\"");
    client.Commands.SendRequest(new SayCommand.Request { text = "hello" });
    // Read before Frame, the only place this program drains the queue.
    Console.WriteLine($"Command sent; queued on the client before the tick: {client.Commands.QueueCount}");
    Frame(local);
    game.Disband();
});

// An online game between two peers on one cloud
var cloud = new PhotonCloud();
var host = Peer(cloud);
var guest = Peer(cloud);
var hostNet = host.Resolve<ILavaNetManager>();
var guestNet = guest.Resolve<ILavaNetManager>();

hostNet.ConnectOnline("host-user", "Hosty", NetworkRegion.Europe, default).Wait(r => Console.WriteLine($"Host connected: {r.success}"));
guestNet.ConnectOnline("guest-user", "Guesty", NetworkRegion.Europe, default).Wait(r => Console.WriteLine($"Guest connected: {r.success}"));
Frame(host, guest);
hostNet.JoinOnlineLobby("main");
guestNet.JoinOnlineLobby("main");
Console.WriteLine($"Both in lobby main: {hostNet.IsConnectedAndIsInLobby(NetworkRegion.Europe, "main") && guestNet.IsConnectedAndIsInLobby(NetworkRegion.Europe, "main")}");

var settings = new CreateGameSettings();
settings.SetGameName("Friday match");
settings.SetApplicationVersion(UnityEngine.Application.version);
hostNet.CreateOnlineGame(settings).Wait(r => Console.WriteLine($"Host created game {r.value.gameCode}: hosting {r.value.isHosting}, server teams {r.value.server.Teams.Count}"));
// Unlike the local setup, this Setup's result is not waited on.
hostNet.currentGame.client.Players.Setup("Hosty", 0);

guestNet.ListGames("friday").Wait(list =>
{
    // Single requires exactly one listed game and throws otherwise.
    var found = list.value.Single();
    Console.WriteLine($"Guest lists \"{found.GameName}\" ({found.GameId}) with {found.PlayerCount} player(s)");
    guestNet.JoinOnlineGame(found.GameId).Wait(r => Console.WriteLine($"Guest joined: {r.success}, hosting {r.value.isHosting}, client teams {r.value.client.Teams.Count}"));
});
Frame(host, guest);
guestNet.currentGame.client.Players.Setup("Guesty", 0);
Console.WriteLine($"Host sees: {Roster(hostNet.currentGame)}; guest sees: {Roster(guestNet.currentGame)}");

guestNet.currentGame.client.Teams.Join(3).Wait(code => Console.WriteLine($"Guest joins team 3: {code}; host sees team 3 held by {hostNet.currentGame.client.Teams.Get(3).Client}"));

// Both online clients run in this process and share the static hook, so info.isMasterClient tells
// which client is printing.
SayCommand.Executor.Executed = (said, info) => Console.WriteLine($"Command executed on the {(info.isMasterClient ? "host" : "guest")}'s client: client {said.fromClient} says \"{said.text}\"");
guestNet.currentGame.client.Commands.SendRequest(new SayCommand.Request { text = "hi from the guest" });
Frame(host, guest);

// Shutdown: each peer's kernel disposes what is left.
foreach (var peer in new[] { local, host, guest })
{
    // Dispose runs before LateDispose on every peer, including the local one whose game was
    // already disbanded.
    peer.Resolve<DisposableManager>().Dispose();
    peer.Resolve<DisposableManager>().LateDispose();
}
Console.WriteLine("Shut down");
