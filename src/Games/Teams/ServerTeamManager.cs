using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Games.Teams
{
    /// <summary>
    /// Server-side owner of the team list. Every successful change fires OnChanged and broadcasts
    /// the whole container to all clients. Client requests are answered with a TeamMessage that
    /// carries a ResponseCodes result.
    /// </summary>
    [Serializable]
    internal class ServerTeamManager : IServerTeamManager, IInitializable, IDisposable
    {
        private INetworkServer _server;
        private IJsonSerializer _serializer;
        
        [SerializeField]
        internal ServerTeamContainer _container = new ServerTeamContainer();

        // Used to store recent reconnect data.
        private Dictionary<int, List<int>> _reconnectMapping = new Dictionary<int, List<int>>();

        [Inject]
        public ServerTeamManager(
            INetworkServer server,
            IJsonSerializer serializer
        )
        {
            _server = server;
            _serializer = serializer;
        }
        
        public void Initialize()
        {
            _server.onClientConnectedEarly += HandleClientConnected;
            _server.onClientDisconnectedEarly += HandleClientDisconnected;
            _server.onMessageReceived += HandleMessageReceived;
        }
        
        public void Dispose()
        {
            _server.onClientConnectedEarly -= HandleClientConnected;
            _server.onClientDisconnectedEarly -= HandleClientDisconnected;
            _server.onMessageReceived -= HandleMessageReceived;
            OnChanged = null;
            // Forgets remembered assignments, so clients reconnecting after this rejoin no teams.
            _reconnectMapping.Clear();
        }

        private void HandleClientConnected(int clientID)
        {
            // Handle rejoining the game state.
            if (_reconnectMapping.TryGetValue(clientID, out var teamIDs) && teamIDs.Count > 0)
            {
                foreach (var teamID in teamIDs)
                {
                    // Each ForceJoin broadcasts its own sync. A team removed in the meantime is
                    // skipped with TeamNotFound.
                    ForceJoin(clientID, teamID);
                }
                // Removing the entry means assignments are restored only on the first reconnect.
                _reconnectMapping.Remove(clientID);
            }
            
            // Always sends the full state to the connecting client, even when nothing was
            // restored.
            Sync(clientID);
        }

        private void HandleClientDisconnected(int clientID)
        {
            // Handle disconnect logic. Although not totally necessary, we are doing this will clients
            // so we can see who was connected to which team in the event we want to enable automatic
            // reconnection.
            foreach (var team in _container.All)
            {
                // ForceLeave answers InvalidRequest for teams this client does not hold, so only
                // the teams it actually held are recorded.
                var result = ForceLeave(clientID, team.TeamID);
                if (result != ResponseCodes.InvalidRequest)
                {
                    Debug.Log($"Client disconnected force leave from team {team.TeamID} = {result.ToString()}");
                    if (!_reconnectMapping.ContainsKey(clientID))
                    {
                        _reconnectMapping.Add(clientID, new List<int>());
                    }

                    // Ids are appended, so a client that held several teams gets all of them back.
                    _reconnectMapping[clientID].Add(team.TeamID);
                }
            }
        }
        
        private void HandleMessageReceived(int clientID, NetworkMessage msg)
        {
            if (msg.Identifier != TeamMessage.NetworkIdentifier)
            {
                return;
            }
        
            var teamMessage = _serializer.FromJson<TeamMessage>(msg.DataString);

            switch (teamMessage.Identifier)
            {
                case TeamMessage.Identifiers.Sync:
                    // Sync only flows from server to clients, so a client's Sync message is
                    // ignored.
                    break;
                case TeamMessage.Identifiers.Join:
                    HandleClientJoin(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.Leave:
                    HandleClientLeave(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.SetPassword:
                    HandleClientSetPassword(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.SetName:
                    HandleClientSetName(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.SetColor:
                    HandleColorSet(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.SetComputerControlled:
                    HandleSetComputerControlled(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.Kick:
                    HandleKick(clientID, teamMessage);
                    break;
                case TeamMessage.Identifiers.SetId:
                    HandleIdSet(clientID, teamMessage);
                    break;
            }
        }
        
        private void HandleClientJoin(int clientID, TeamMessage msg)
        {              
            var team = Get(msg.TeamID);

            if (team != null)
            {
                // A requested join succeeds only on an unoccupied team, unlike ForceJoin.
                if (!team.HasClient)
                {
                    // msg.Data carries the password the client supplied.
                    if (_container.CheckPassword(msg.TeamID, msg.Data))
                    {
                        ForceJoin(clientID, msg.TeamID);
                        Send(clientID, new TeamMessage(TeamMessage.Identifiers.Join, ResponseCodes.Success, msg.TeamID));
                    }
                    else
                    {
                        Send(clientID, new TeamMessage(TeamMessage.Identifiers.Join, ResponseCodes.WrongPassword, msg.TeamID));                        
                    }
                }
                else
                {
                    Send(clientID, new TeamMessage( TeamMessage.Identifiers.Join, ResponseCodes.InvalidRequest, msg.TeamID));    
                }
            }
            else
            {
                Send(clientID, new TeamMessage( TeamMessage.Identifiers.Join, ResponseCodes.TeamNotFound, msg.TeamID));
            }
        }
        
        private void HandleClientLeave(int clientID, TeamMessage msg)
        {              
            var team = Get(msg.TeamID);

            if (team != null)
            {
                // Leaving, renaming, and setting the password, color or id all require that this
                // client holds the team.
                if (team.ControlledByClient(clientID))
                {
                    ForceLeave(clientID, msg.TeamID);
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.Leave, ResponseCodes.Success, msg.TeamID));
                }
                else
                {
                    Send(clientID, new TeamMessage( TeamMessage.Identifiers.Leave, ResponseCodes.InvalidRequest, msg.TeamID));                    
                }
            }
            else
            {
                Send(clientID, new TeamMessage( TeamMessage.Identifiers.Leave, ResponseCodes.TeamNotFound, msg.TeamID));
            }

        }            
        
        private void HandleClientSetPassword(int clientID,  TeamMessage msg)
        {     
            var team = Get(msg.TeamID);
                        
            if (team != null)
            {
                if (team.ControlledByClient(clientID))
                {
                    _container.SetPassword(msg.TeamID, msg.Data);
                    // The change is broadcast to everyone before the requester gets its Success
                    // reply.
                    SignalChange();
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetPassword, ResponseCodes.Success, msg.TeamID));
                }
                else
                {
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetPassword, ResponseCodes.InvalidRequest, msg.TeamID));                    
                }
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetPassword, ResponseCodes.TeamNotFound, msg.TeamID));
            }
        }
        
        private void HandleClientSetName(int clientID,  TeamMessage msg)
        {     
            var team = Get(msg.TeamID);
                        
            if (team != null)
            {
                if (team.ControlledByClient(clientID))
                {
                    ((Team)team).Name = msg.Data;
                    SignalChange();
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetName, ResponseCodes.Success, msg.TeamID));
                }
                else
                {
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetName, ResponseCodes.InvalidRequest, msg.TeamID));                    
                }
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetName, ResponseCodes.TeamNotFound, msg.TeamID));
            }
        }        
        
        private void HandleColorSet(int clientID, TeamMessage msg)
        {
            var team = Get(msg.TeamID);
                        
            if (team != null)
            {
                // Data must be integer text. int.Parse throws on anything else, and then no reply
                // is sent.
                if (team.ControlledByClient(clientID))
                {
                    ((Team)team).Color = int.Parse(msg.Data);
                    SignalChange();
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetColor, ResponseCodes.Success, msg.TeamID));
                }
                else
                {
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetColor, ResponseCodes.InvalidRequest, msg.TeamID));                    
                }
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetColor, ResponseCodes.TeamNotFound, msg.TeamID));
            }
        }
        
        private void HandleSetComputerControlled(int clientID,  TeamMessage msg)
        {        
            // Computer control and kicking are reserved for the master client.
            if (clientID == _server.masterClientId)
            {
                // Data must read "true" or "false" in any case, because bool.Parse throws
                // otherwise.
                var result = SetComputerControlled(msg.TeamID, bool.Parse(msg.Data));
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetComputerControlled, result, msg.TeamID));
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetComputerControlled, ResponseCodes.InvalidRequest, msg.TeamID));
            }
        }
        
        private void HandleKick(int clientID, TeamMessage msg)
        {                   
            if (clientID == _server.masterClientId)
            {
                var result = KickTeam(msg.TeamID);
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.Kick, result, msg.TeamID));
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.Kick, ResponseCodes.InvalidRequest, msg.TeamID));
            }
        }
        
        private void HandleIdSet(int clientID, TeamMessage msg)
        {                   
            var team = Get(msg.TeamID);
            
            if (team != null)
            {
                // int.Parse throws on non-numeric Data before any ownership check runs.
                var newId = int.Parse(msg.Data);

                // Rejects an id already in use, because lookups by TeamID expect exactly one team
                // per id.
                if (!All.Any(x => x.TeamID == newId) && team.ControlledByClient(clientID))
                {
                    _container.SetTeamId(msg.TeamID, newId);
                    SignalChange();
                    // The reply keeps the old id in TeamID and the new id in Data.
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetId, ResponseCodes.Success, msg.TeamID, msg.Data));
                }
                else
                {              
                    Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetId, ResponseCodes.InvalidRequest, msg.TeamID, ""));
                }
            }
            else
            {
                Send(clientID, new TeamMessage(TeamMessage.Identifiers.SetId, ResponseCodes.TeamNotFound, msg.TeamID, ""));
            }
        }
        
        /// <summary>
        /// Sends out the current team state to all clients, which will tell them to refresh their lobby state.
        /// </summary>
        private void SyncAll()
        {
            var message = _serializer.ToJson(_container);
            // -1 marks a message that concerns no single team.
            SendAll(new TeamMessage(TeamMessage.Identifiers.Sync, ResponseCodes.Success, -1, message));
        }

        private void Sync(int clientID)
        {
            var message = _serializer.ToJson(_container);
            Send(clientID, new TeamMessage(TeamMessage.Identifiers.Sync, ResponseCodes.Success, -1, message));
        }
        
        private void Send(int clientID, TeamMessage teamMessage)
        {
            var json = _serializer.ToJson(teamMessage);
            var message = new NetworkMessage(
                TeamMessage.NetworkIdentifier,
                GetTeamMessage(teamMessage),
                Encoding.UTF8.GetBytes(json),
                _server.ShouldCompressMessages);
            _server.Send(clientID, message);
        }
        
        private void SendAll(TeamMessage teamMessage)
        {
            var json = _serializer.ToJson(teamMessage);
            var message = new NetworkMessage(
                TeamMessage.NetworkIdentifier,
                GetTeamMessage(teamMessage),
                Encoding.UTF8.GetBytes(json),
                _server.ShouldCompressMessages);
            _server.SendAll(message);
        }
        
        private string GetTeamMessage(TeamMessage message)
        {
            // Builds a label such as "TeamMessage.Join" from the enum name.
            return $"TeamMessage.{message.Identifier.ToString()}";
        }

        private void SignalChange()
        {
            // OnChanged runs before the broadcast, so state changed by its listeners goes out in
            // this sync.
            OnChanged.SafeInvoke();
            SyncAll();
        }
        
        public Action OnChanged { get; set;  }

        public ITeam[] All => _container.All;
        
        public ITeam Get(int teamID)
        {
            return _container.Get(teamID);
        }
        
        public int Count => _container.Count;

        public ITeam[] GetAllForPlayer(int clientID)
        {
            return _container.All.Where(x => x.ControlledByClient(clientID)).ToArray();
        }
        
        public bool IsPlayerInTeam(int clientID, int teamID)
        {
            return _container.All.Any(x => x.TeamID == teamID && x.ControlledByClient(clientID));
        }
        
        public ITeam Add(string name = "")
        {
            var team = _container.Add(name);
            SignalChange();
            return team;
        }

        public ITeam Add(int id)
        {
            var team = _container.Add(id);
            SignalChange();
            return team;
        }
        
        public ITeam Add(ITeam team)
        {
            _container.Add(team as Team);
            SignalChange();
            return team;
        }
        
        public ResponseCodes Remove(int teamID)
        {
            if (!_container.Remove(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }
            SignalChange();
            return ResponseCodes.Success;
        }
        
        public ResponseCodes RemoveAllEmpty()
        {               
            var teams = All;
            foreach (var team in teams)
            {
                // Teams held by a client or by the computer are kept. SignalChange fires even when
                // nothing was removed.
                if (!team.HasClient && !team.IsComputerControlled)
                {
                    _container.Remove(team.TeamID);
                }
            }       
            SignalChange();
            return ResponseCodes.Success;
        }

        public ResponseCodes ForceJoin(int clientID, int teamID)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            // Rejects only when this same client already holds the team. A team held by another
            // client is handed over.
            if (team.Client == clientID)
            {
                return ResponseCodes.InvalidRequest;
            }
                        
            team.SetClient(clientID);     
            SignalChange();
            return ResponseCodes.Success;
        }
        
        public ResponseCodes ForceLeave(int clientID, int teamID)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }
            
            var team = _container.Get(teamID);
            // Returns InvalidRequest unless this exact client holds the team.
            // HandleClientDisconnected relies on that code.
            if (team.Client != clientID)
            {
                return ResponseCodes.InvalidRequest;
            }
            
            team.ClearClient();     
            SignalChange();
            return ResponseCodes.Success;
        }
        
        public ResponseCodes ClearTeam(int teamID)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            // A computer-controlled team with no client counts as empty here and is left
            // untouched.
            if (!team.HasClient)
            {
                return ResponseCodes.InvalidRequest;
            }

            team.ClearClient();
            team.IsComputerControlled = false;
            SignalChange();
            return ResponseCodes.Success;
        }

        public ResponseCodes SetComputerControlled(int teamID, bool isComputerControlled)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            if (team.IsComputerControlled == isComputerControlled)
            {
                return ResponseCodes.InvalidRequest;
            }

            team.IsComputerControlled = isComputerControlled;
            // Switching in either direction also drops the human client.
            team.ClearClient();
            SignalChange();
            return ResponseCodes.Success;  
        }

        public ResponseCodes SetName(int teamID, string name)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            // Setting the same name returns InvalidRequest and sends no sync.
            if (team.Name == name)
            {
                return ResponseCodes.InvalidRequest;
            }

            team.Name = name;
            SignalChange();
            return ResponseCodes.Success;
        }

        public ResponseCodes SetColor(int teamID, int color)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            // Setting the same color returns InvalidRequest and sends no sync.
            if (team.Color == color)
            {
                return ResponseCodes.InvalidRequest;
            }

            team.Color = color;
            SignalChange();
            return ResponseCodes.Success;
        }
        
        public ResponseCodes KickTeam(int teamID)
        {
            if (!_container.Contains(teamID))
            {
                return ResponseCodes.TeamNotFound;
            }

            var team = _container.Get(teamID);
            // Kick applies to a team held by a client or by the computer, and it clears both.
            if (!team.HasClient && !team.IsComputerControlled)
            {
                return ResponseCodes.InvalidRequest;
            }

            team.IsComputerControlled = false;
            team.ClearClient();
            SignalChange();
            return ResponseCodes.Success;
        }
        
        public bool IsMasterClient(int clientId)
        {
            return _server.masterClientId == clientId;
        }
    }
}
