using System.Collections.Generic;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Minor utility class that pools commands so they can be reused instead of creating new ones for every command logic that gets executed
    /// </summary>
    internal class ResponseBuilderPool
    {
        readonly string _identifier;
        private CommandFactory _commandFactory;
        /// <summary>
        /// Unbounded queue with no check for duplicates, so despawning the same builder twice lets
        /// two Spawn calls get it.
        /// </summary>
        private Queue<ICommandResponseBuilder> _inactiveBuilders = new Queue<ICommandResponseBuilder>();

        public ResponseBuilderPool(string identifier, CommandFactory commandFactory)
        {
            _identifier = identifier;
            _commandFactory = commandFactory;
        }

        /// <summary>
        /// Reuses a despawned builder when one exists; its old state is not reset here.
        /// </summary>
        public ICommandResponseBuilder Spawn()
        {
            if (_inactiveBuilders.Count > 0)
            {
                return _inactiveBuilders.Dequeue();
            }

            return _commandFactory.CreateCommandBuilder(_identifier);
        }

        public void Despawn(ICommandResponseBuilder responseBuilder)
        {
            _inactiveBuilders.Enqueue(responseBuilder);
        }
    }
}
