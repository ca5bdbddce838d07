/*
 * Exposes the client side of a game as one object: the constructor pulls the command processor,
 * player manager and team manager out of a context, and Dispose tears that context down and drops
 * every reference.
 */
using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Networking.Games
{
    internal class Client : IClient
    {
        /// <summary>
        /// Falls back to -1 whenever no player manager or local player is available, which includes
        /// after Dispose has nulled Players.
        /// </summary>
        public int ClientID => Players?.LocalPlayer?.ClientID ?? -1;
        
        public IContext Context { get; private set; }
        public IClientCommandProcessor Commands { get; private set; }
        public IClientPlayerManager Players { get; private set; }
        public IClientTeamManager Teams { get; private set; }
        
        [Inject]
        public Client(IContext context)
        {
            Context = context;
            Commands = context.GetInstance<IClientCommandProcessor>();
            Players = context.GetInstance<IClientPlayerManager>();
            Teams = context.GetInstance<IClientTeamManager>();
        }
        
        public void Dispose()
        {
            Context.Dispose();
            Context.LateDispose();
            Context = null;
            Commands = null;
            Players = null;
            Teams = null;
        }
    }
}
