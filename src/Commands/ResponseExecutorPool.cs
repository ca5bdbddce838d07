using System.Collections.Generic;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Minor utility class that pools commands so they can be reused instead of creating new ones for every command logic that gets executed
    /// </summary>
    internal class ResponseExecutorPool
    {
        readonly string _identifier;
        private CommandFactory _commandFactory;
        /// <summary>
        /// Unbounded pool with no duplicate check, so each executor must be despawned only once.
        /// </summary>
        private Queue<ICommandResponseExecutor> _inactiveExecutors = new Queue<ICommandResponseExecutor>();

        public ResponseExecutorPool(string identifier, CommandFactory commandFactory)
        {
            _identifier = identifier;
            _commandFactory = commandFactory;
        }

        /// <summary>
        /// Reuses a despawned executor when one exists, and only creates a new one when the pool is
        /// empty.
        /// </summary>
        public ICommandResponseExecutor Spawn()
        {
            if (_inactiveExecutors.Count > 0)
            {
                return _inactiveExecutors.Dequeue();
            }

            return _commandFactory.CreateResponseExecutor(_identifier);
        }

        public void Despawn(ICommandResponseExecutor executor)
        {
            _inactiveExecutors.Enqueue(executor);
        }
    }
}
