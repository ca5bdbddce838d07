/*
 * Wire envelope for team-manager traffic: Identifier names the action, TeamID the team it targets,
 * Code a response code, and Data an optional string payload that defaults to empty.
 */
using System;
using UnityEngine;

namespace Fennelia.Networking.Games.Teams
{
    [Serializable]
    internal struct TeamMessage
    {
        public const string NetworkIdentifier = "team-manager";

        public enum Identifiers
        {
            Sync,
            Join,
            Leave,
            SetPassword,
            SetName,
            SetComputerControlled,
            Kick,
            SetId,
            SetColor
        }
        
        public Identifiers Identifier;
        
        public ResponseCodes Code;

        public int TeamID;

        public string Data;

        public TeamMessage(Identifiers identifier, ResponseCodes code, int teamID, string data = "")
        {
            Identifier = identifier;
            Code = code;
            TeamID = teamID;
            Data = data;
        }
    }    
}
