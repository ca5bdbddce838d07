/*
 * Server-side counterpart of Client: the constructor takes the command processor, player manager
 * and team manager from a context, and Dispose disposes and late-disposes that context before
 * dropping every reference.
 */
using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class Server : IServer
    {
        public IContext Context { get; private set; }
        public IServerCommandProcessor Commands { get; private set; }
        public IServerPlayerManager Players { get; private set; }
        public IServerTeamManager Teams { get; private set; }
        
        [Inject]
        public Server(IContext context)
        {
            Context = context;
            Commands = context.GetInstance<IServerCommandProcessor>();
            Players = context.GetInstance<IServerPlayerManager>();
            Teams = context.GetInstance<IServerTeamManager>();
        }
        
        public void Dispose()
        {
            // Dispose runs before LateDispose, matching Zenject's two teardown phases.
            Context.Dispose();
            Context.LateDispose();
            Context = null;
            Commands = null;
            Players = null;
            Teams = null;
        }
    }
}
