/*
 * Decides where a server response goes: executed on the server, sent to clients, or both.
 */
namespace Fennelia.Networking.Commands
{
    public enum ResponseProcessType
    {
        ExecuteOnServer,
        SendToAll,
        SendToAllAndExecuteOnServer,
        SendToClients,
        SendToClientsAndExecuteOnServer,
    }
}
