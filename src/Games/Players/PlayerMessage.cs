/*
 * Wire envelope for player-manager traffic: Identifier picks the handler, Code carries a response
 * code and Data a JSON payload. The constructor without a code sets ResponseCodes.Empty, which is
 * how client requests such as Setup are built.
 */
using System;
using UnityEngine;

namespace Fennelia.Networking.Games.Players
{
    [Serializable]
    internal struct PlayerMessage
    {
        public const string NetworkIdentifier = "player-manager";
        
        public enum Identifiers
        {
            Sync,
            Setup,
            Connected,
            Disconnected
        }
        
        public Identifiers Identifier;
        
        public ResponseCodes Code;

        public string Data;
        
        public PlayerMessage(Identifiers identifier, ResponseCodes code, string data = "")
        {
            Identifier = identifier;
            Code = code;
            Data = data;
        }

        public PlayerMessage(Identifiers identifier, string data = "")
        {
            Identifier = identifier;
            Code = ResponseCodes.Empty;
            Data = data;
        }
    }    
}
