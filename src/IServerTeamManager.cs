/*
 * Server-side team control: adds teams by name, ID or instance, removes them, forces clients in or
 * out, and changes team settings directly, returning response codes instead of asynchronous
 * handles.
 */
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking
{
    public interface IServerTeamManager : ITeamManager
    {
        ITeam Add(string name = "");
        ITeam Add(int id);
        ITeam Add(ITeam team);

        ResponseCodes Remove(int teamID);
        ResponseCodes RemoveAllEmpty();

        ResponseCodes ForceJoin(int clientID, int teamID);
        ResponseCodes ForceLeave(int clientID, int teamID);
        ResponseCodes ClearTeam(int teamID);

        ResponseCodes SetComputerControlled(int teamID, bool isComputerControlled);
        ResponseCodes SetName(int teamID, string name);
        ResponseCodes SetColor(int teamID, int color);
        ResponseCodes KickTeam(int teamID);

        bool IsMasterClient(int clientId);
    }
}
