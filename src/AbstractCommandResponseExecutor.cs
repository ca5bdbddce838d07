/*
 * Lets a response executor be written against a single response type T. The untyped Execute casts
 * and forwards to the typed override, so any other type throws InvalidCastException.
 */
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// Typesafety wrapper for a response executor
    /// </summary>
    public abstract class AbstractCommandResponseExecutor<T> : ICommandResponseExecutor where T : ICommandResponse
    {
        protected abstract void Execute(T response, ExecutorInfo info);

        public void Execute(ICommandResponse response, ExecutorInfo info)
        {
            Execute((T)response, info);
        }
    }
}
