/*
 * Server side of a game: its context, command processor, and team and player managers.
 */
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    public interface IServer 
    {
        IContext Context { get; }
        IServerCommandProcessor Commands { get; }
        IServerTeamManager Teams { get; }
        IServerPlayerManager Players { get; }

        void Dispose();
    }
}
