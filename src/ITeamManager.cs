/*
 * Team list view: all teams, lookup by ID or by player, membership checks and a count.
 */
using System;

namespace Fennelia.Networking
{
    public interface ITeamManager
    {
        public Action OnChanged { get; set; }
        public ITeam[] All { get; }
        public ITeam Get(int teamID);
        public ITeam[] GetAllForPlayer(int clientID);
        public bool IsPlayerInTeam(int clientID, int teamID);
        public int Count { get; }
    }
}
