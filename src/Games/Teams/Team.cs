/*
 * Serializable team record with an id, colour, name, password and computer-control flags, and an
 * optional owning client.
 */
using System;
using UnityEngine;

namespace Fennelia.Networking.Games.Teams
{
    [Serializable]
    public class Team : ITeam
    {
        [SerializeField] 
        private int _teamID;

        [SerializeField]
        private int _color;

        [SerializeField]
        private string _name;
        
        [SerializeField]
        private bool _isPasswordProtected;
        
        [SerializeField]
        private bool _isComputerControlled;

        /// <summary>
        /// -1 marks a team with no client; HasClient and ControlledByClient both treat any negative
        /// value as unowned.
        /// </summary>
        [SerializeField]
        private int _client = -1;

        public Team(int teamID, int client = -1)
        {
            _teamID = teamID;
            // The colour starts equal to the id, so team 3 gets colour 3 until Color is set.
            _color = _teamID;
            _client = client;
        }

        public void SetClient(int client)
        {
            _client = client;
        }

        public void ClearClient()
        {
            _client = -1;
        }

        public int TeamID => _teamID;

        public int Color
        {
            get => _color;
            internal set => _color = value;
        }

        public int Client => _client;

        public bool HasClient => _client >= 0;

        public bool IsPasswordProtected
        {
            get => _isPasswordProtected;
            internal set => _isPasswordProtected = value;
        }

        public string Name
        {
            get => _name;
            internal set => _name = value;
        }

        public bool ControlledByClient(int clientID)
        {            
            // Because the owner must be non-negative, passing -1 never matches an unowned team.
            return _client >= 0 && clientID == _client;
        }

        public bool IsComputerControlled
        {
            get => _isComputerControlled;
            internal set => _isComputerControlled = value;
        }

        public void SetTeamId(int newTeamId)
        {
            // Only the id changes; the colour keeps its old value, and TeamContainer.Get expects
            // ids to stay unique.
            _teamID = newTeamId;
        }
    }    
}
