/*
 * Collects requests and responses while a response is built; each response takes a process type
 * and either no target, one client or several.
 */
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
	public interface IAbstractCommandResponseBuilder
	{
        void Add(ICommandRequest request);
        void Add(ICommandResponse response, ResponseProcessType type, int toClientID);
        void Add(ICommandResponse response, ResponseProcessType type);
        void Add(ICommandResponse response, ResponseProcessType type, int[] toClientIDs);
    }
}
