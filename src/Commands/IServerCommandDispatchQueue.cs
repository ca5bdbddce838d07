/*
 * Queues a built response for delivery to clients, either to all of them or to listed IDs, and
 * toggles statistics collection for that delivery.
 */
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Players;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking.Commands
{
    public interface IServerCommandDispatchQueue
    {
        void QueueMessageToClients(ICommandResponse response, int[] clientIDs, bool sendToAll, ServerCommandAnalyzer serverCommandAnalyzer);
        void EnableCommandStatisticsCollection(bool isEnabled);
    }
}
