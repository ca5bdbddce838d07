using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking
{
    /// <summary>
    /// Executor used for <see cref="ICommandResponse">responses</see> from the server.
    /// 
    /// Executors should normally not store any states, since instances are created and destroyed when validations are requested.
    /// </summary>
    public interface ICommandResponseExecutor
    {
        /// <summary>
        /// Called once per response on each side that runs it. The info shows whether this is the
        /// server.
        /// </summary>
        void Execute(ICommandResponse response, ExecutorInfo info);
    }
}
