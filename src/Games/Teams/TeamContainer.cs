/*
 * Serializable list of teams that hands out ids and adds, removes and looks up teams by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fennelia.Networking.Games.Teams
{
    [Serializable]
    internal class TeamContainer
    {        
        [SerializeField]
        protected int _nextTeamID;
        
        [SerializeField]
        protected List<Team> _teams;
        
        public TeamContainer(int nextTeamID = 0, List<Team> teams = null)
        {
            _nextTeamID = nextTeamID;
            _teams = teams ?? new List<Team>();
        }

        public ITeam[] All => _teams.Cast<ITeam>().ToArray();

        public int Count => _teams.Count;

        public virtual Team Add()
        {
            while (Contains(_nextTeamID)) _nextTeamID++;
            var team = Add(_nextTeamID);
            _nextTeamID++;
            return team;
        }

        public virtual Team Add(int teamID)
        {
            // A duplicate id is refused by returning null rather than throwing.
            if (Contains(teamID)) return null;
            var team = new Team(teamID) {Color = teamID};
            _teams.Add(team);
            return team;
        }
        
        /// <summary>
        /// Removes a team.
        /// </summary>
        public virtual bool Remove(int teamID)
        {
            var team = Get(teamID);
            if (team == null)
            {
                return false;
            }
            _teams.Remove(team);
            return true;
        }
        
        public Team Get(int teamID)
        {
            // SingleOrDefault throws if two teams share an id, so ids must stay unique, including
            // after Team.SetTeamId.
            return _teams.SingleOrDefault(x => x.TeamID == teamID);
        }
        
        public bool Contains(int teamID)
        {
            return Get(teamID) != null;
        }
    }
}
