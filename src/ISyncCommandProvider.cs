/*
 * Supplies the sync request the server processes for each newly connected client.
 */
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    public interface ISyncCommandProvider
    {
        ICommandRequest GetRequest(int clientID);
    }

}
