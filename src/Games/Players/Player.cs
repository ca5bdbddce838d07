/*
 * Serializable player record with a fixed client id, plus a name and addon count that only this
 * assembly can set; a new player starts with an empty name and zero addons.
 */
using System;
using UnityEngine;

namespace Fennelia.Networking.Games.Players
{
    [Serializable]
    public class Player : IPlayer
    {
        [SerializeField]
        private int _clientID;

        [SerializeField]
        private string _name;
        
        [SerializeField]
        private int _addons;

        public Player(int clientID)
        {
            _clientID = clientID;
            _name = string.Empty;
            _addons = 0;
        }

        public int ClientID => _clientID;

        public string Name
        {
            get => _name;
            internal set => _name = value;
        }

        public int Addons
        {
            get => _addons;
            internal set => _addons = value;
        }
    }
}
