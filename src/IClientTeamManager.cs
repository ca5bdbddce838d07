/*
 * Extends the team manager with client-side team operations, each addressed by team ID, run
 * asynchronously and resolved to a response code. It also adds a sync callback and the joined team
 * list.
 */
using System;
using Fennelia.Utilities;
using Fennelia.Networking.Games.Teams;

namespace Fennelia.Networking
{
    public interface IClientTeamManager : ITeamManager
    {
        public Action OnSynced { get; set; }
        /// <summary>
        /// The password defaults to an empty string when not given.
        /// </summary>
        public Async<ResponseCodes> Join(int teamID, string password = "");
        public Async<ResponseCodes> Leave(int teamID);
        public Async<ResponseCodes> SetPassword(int teamID, string password);
        public Async<ResponseCodes> SetName(int teamID, string name);
        public Async<ResponseCodes> SetColor(int teamID, int color);
        public Async<ResponseCodes> SetComputerControlled(int teamID, bool isComputerControlled);
        public Async<ResponseCodes> Kick(int teamID);
        public Async<ResponseCodes> SetId(int teamID, int newTeamId);
        public ITeam[] Joined { get; }
    }
}
