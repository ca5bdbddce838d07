using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Games.Teams
{
    /// <summary>
    /// Client-side view of the team list. Local changes are only requested from the host and take
    /// effect once the host replies or sends a sync.
    /// </summary>
    [Serializable]
    internal class ClientTeamManager : IClientTeamManager, IInitializable, IDisposable
    {
        private INetworkClient _client;
        private IJsonSerializer _serializer;

        [SerializeField]
        internal TeamContainer _container = new TeamContainer(0);

        [Inject]
        public ClientTeamManager(INetworkClient client, IJsonSerializer serializer)
        {
            _client = client;
            _serializer = serializer;
        }

        /// <summary>
        /// One pending request per team ID for each kind of request. A second call for the same
        /// team before the reply gets the same Async back instead of sending again.
        /// </summary>
        private readonly Dictionary<int, Async<ResponseCodes>> _joinAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _leaveAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _passwordAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _nameAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _colorAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _computerControlledAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _kickAsyncs = new Dictionary<int, Async<ResponseCodes>>();
        private readonly Dictionary<int, Async<ResponseCodes>> _setIdAsyncs = new Dictionary<int, Async<ResponseCodes>>();

        /// <summary>
        /// Must run before any request is made, or replies are never seen and the returned Asyncs
        /// never complete.
        /// </summary>
        public void Initialize()
        {
            _client.onMessageReceived += HandleMessageReceived;
        }

        public Action OnSynced { get; set; }

        /// <summary>
        /// Pending Asyncs are dropped without being completed, so callers still waiting on them are
        /// never notified after disposal.
        /// </summary>
        public void Dispose()
        {
            _client.onMessageReceived -= HandleMessageReceived;

            _joinAsyncs?.Clear();
            _leaveAsyncs?.Clear();
            _passwordAsyncs?.Clear();
            _nameAsyncs?.Clear();
            _colorAsyncs?.Clear();
            _computerControlledAsyncs?.Clear();
            _kickAsyncs?.Clear();
            _setIdAsyncs?.Clear();
        }

        /// <summary>
        /// Only "team-manager" messages are handled; an unknown team message identifier throws
        /// instead of being ignored.
        /// </summary>
        private void HandleMessageReceived(NetworkMessage msg)
        {
            if (msg.Identifier != TeamMessage.NetworkIdentifier)
            {
                return;
            }

            var teamMessage = _serializer.FromJson<TeamMessage>(msg.DataString);

            switch (teamMessage.Identifier)
            {
                case TeamMessage.Identifiers.Sync:
                    HandleSync(teamMessage);
                    break;
                case TeamMessage.Identifiers.Join:
                    HandleJoin(teamMessage);
                    break;
                case TeamMessage.Identifiers.Leave:
                    HandleLeave(teamMessage);
                    break;
                case TeamMessage.Identifiers.SetPassword:
                    HandleSetPassword(teamMessage);
                    break;
                case TeamMessage.Identifiers.SetName:
                    HandleSetName(teamMessage);
                    break;
                case TeamMessage.Identifiers.SetColor:
                    HandleSetColor(teamMessage);
                    break;
                case TeamMessage.Identifiers.SetComputerControlled:
                    HandleSetComputerControlled(teamMessage);
                    break;
                case TeamMessage.Identifiers.Kick:
                    HandleKick(teamMessage);
                    break;
                case TeamMessage.Identifiers.SetId:
                    HandleChangeId(teamMessage);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sync replaces the whole local team list. OnChanged fires before OnSynced, so OnSynced
        /// handlers see the updated list and any changed-handler work already done.
        /// </summary>
        private void HandleSync(TeamMessage msg)
        {
            _serializer.FromJsonOverwrite(msg.Data, _container);

            OnChanged?.Invoke();
            OnSynced?.Invoke();
        }

        /// <summary>
        /// A reply for a team with no pending join is ignored, whether it is a duplicate or was
        /// requested elsewhere. The entry is removed after completion so the next Join sends a new
        /// request.
        /// </summary>
        private void HandleJoin(TeamMessage msg)
        {
            if (!_joinAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _joinAsyncs[msg.TeamID].Complete(msg.Code);
            _joinAsyncs.Remove(msg.TeamID);
        }

        private void HandleLeave(TeamMessage msg)
        {
            if (!_leaveAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _leaveAsyncs[msg.TeamID].Complete(msg.Code);
            _leaveAsyncs.Remove(msg.TeamID);
        }

        private void HandleSetPassword(TeamMessage msg)
        {
            if (!_passwordAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _passwordAsyncs[msg.TeamID].Complete(msg.Code);
            _passwordAsyncs.Remove(msg.TeamID);
        }

        private void HandleSetName(TeamMessage msg)
        {
            if (!_nameAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _nameAsyncs[msg.TeamID].Complete(msg.Code);
            _nameAsyncs.Remove(msg.TeamID);
        }

        private void HandleSetColor(TeamMessage msg)
        {
            if (!_colorAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _colorAsyncs[msg.TeamID].Complete(msg.Code);
            _colorAsyncs.Remove(msg.TeamID);
        }

        private void HandleSetComputerControlled(TeamMessage msg)
        {
            if (!_computerControlledAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _computerControlledAsyncs[msg.TeamID].Complete(msg.Code);
            _computerControlledAsyncs.Remove(msg.TeamID);
        }

        private void HandleKick(TeamMessage msg)
        {
            if (!_kickAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _kickAsyncs[msg.TeamID].Complete(msg.Code);
            _kickAsyncs.Remove(msg.TeamID);
        }

        private void HandleChangeId(TeamMessage msg)
        {
            if (!_setIdAsyncs.ContainsKey(msg.TeamID))
            {
                return;
            }

            _setIdAsyncs[msg.TeamID].Complete(msg.Code);
            _setIdAsyncs.Remove(msg.TeamID);
        }

        /// <summary>
        /// The message name carries the identifier, e.g. "TeamMessage.Join", while the payload is
        /// the whole message as UTF-8 JSON.
        /// </summary>
        private void Send(TeamMessage teamMessage)
        {
            var json = _serializer.ToJson(teamMessage);

            var netMessage = new NetworkMessage(
                TeamMessage.NetworkIdentifier,
                $"TeamMessage.{teamMessage.Identifier.ToString()}",
                System.Text.Encoding.UTF8.GetBytes(json),
                _client.ShouldCompressMessages
            );

            _client.Send(netMessage);
        }

        /// <summary>
        /// Joins a team by the ID.
        /// </summary>
        /// <param name="teamID">The ID of the team to join</param>
        /// <param name="password">A password if required. Empty if not "" by default.</param>
        /// <returns>Returns an <see cref="Async" /> with a result that gives a <see cref="ResponseCodes" />.</returns>
        public Async<ResponseCodes> Join(int teamID, string password = "")
        {
            // Checked before the team lookup, so a repeated call returns the pending request even
            // if the team has since vanished from the local list.
            if (_joinAsyncs.ContainsKey(teamID))
            {
                return _joinAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            // Joining a team the local player already controls is rejected locally without
            // contacting the host.
            if (team.ControlledByClient(_client.localPlayerId))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }


            var async = new Async<ResponseCodes>();
            _joinAsyncs.Add(teamID, async);

            // The request code is always Success; the host's reply carries the real code. The
            // password travels as the message's string field.
            var message = new TeamMessage(TeamMessage.Identifiers.Join, ResponseCodes.Success, teamID, password);
            Send(message);

            return async;
        }

        /// <summary>
        /// Leaves a team by the ID.
        /// </summary>
        /// <param name="teamID">The ID of the team to leave</param>
        /// <returns>Returns an <see cref="Async" /> with a result that gives a <see cref="ResponseCodes" />.</returns>
        public Async<ResponseCodes> Leave(int teamID)
        {
            if (_leaveAsyncs.ContainsKey(teamID))
            {
                return _leaveAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            // Only teams the local player controls can be left. The same rule applies to password,
            // name and ID changes.
            if (!Joined.Contains(team))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _leaveAsyncs.Add(teamID, async);

            var message = new TeamMessage(TeamMessage.Identifiers.Leave, ResponseCodes.Success, teamID, "");
            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to change the team password for a specific team ID.
        /// </summary>
        /// <param name="teamID">The ID one is choosing.</param>
        /// <param name="password">The new password.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> SetPassword(int teamID, string password)
        {
            if (_passwordAsyncs.ContainsKey(teamID))
            {
                return _passwordAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            if (!Joined.Contains(team))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _passwordAsyncs.Add(teamID, async);

            var message = new TeamMessage(TeamMessage.Identifiers.SetPassword, ResponseCodes.Success, teamID, password);
            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to change the team name for a specific team ID.
        /// </summary>
        /// <param name="teamID">The ID one is choosing.</param>
        /// <param name="name">The new name.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> SetName(int teamID, string name)
        {
            if (_nameAsyncs.ContainsKey(teamID))
            {
                return _nameAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            if (!Joined.Contains(team))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _nameAsyncs.Add(teamID, async);

            var message = new TeamMessage(TeamMessage.Identifiers.SetName, ResponseCodes.Success, teamID, name);
            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to change the team color for a specific team ID.
        /// </summary>
        /// <param name="teamID">The ID one is choosing.</param>
        /// <param name="color">The new color.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> SetColor(int teamID, int color)
        {
            if (_colorAsyncs.ContainsKey(teamID))
            {
                return _colorAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            if (!Joined.Contains(team))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _colorAsyncs.Add(teamID, async);

            // The color is sent as its decimal text, e.g. 3 becomes "3"; the host has to parse it
            // back.
            var message = new TeamMessage(TeamMessage.Identifiers.SetColor, ResponseCodes.Success, teamID, color.ToString());
            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to change whether or not a team/player is computer controlled.
        /// </summary>
        /// <param name="teamID">The ID of the team/player.</param>
        /// <param name="isComputerControlled">Whether the team/player should be computer controlled.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> SetComputerControlled(int teamID, bool isComputerControlled)
        {
            if (_computerControlledAsyncs.ContainsKey(teamID))
            {
                return _computerControlledAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            // Only the master client may change computer control or kick; other clients get
            // InvalidRequest without a message being sent.
            if (!_client.isMasterClient)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _computerControlledAsyncs.Add(teamID, async);

            var message = new TeamMessage(
                TeamMessage.Identifiers.SetComputerControlled,
                ResponseCodes.Success,
                teamID,
                isComputerControlled.ToString()
            );

            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to kick a team or player from the party.
        /// </summary>
        /// <param name="teamID">The ID of the team/player.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> Kick(int teamID)
        {
            if (_kickAsyncs.ContainsKey(teamID))
            {
                return _kickAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            if (!_client.isMasterClient)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _kickAsyncs.Add(teamID, async);

            var message = new TeamMessage(TeamMessage.Identifiers.Kick, ResponseCodes.Success, teamID, "");
            Send(message);

            return async;
        }

        /// <summary>
        /// Attempts to change the team id for a specific team ID.
        /// </summary>
        /// <param name="teamID">The ID to apply the new ID to.</param>
        /// <param name="newTeamId">The new team ID.</param>
        /// <returns>Returns <see cref="Async" /> with a result that returns a response code.</returns>
        public Async<ResponseCodes> SetId(int teamID, int newTeamId)
        {
            // Pending renumbers are keyed by the old ID. The reply must carry that old ID to
            // complete this Async.
            if (_setIdAsyncs.ContainsKey(teamID))
            {
                return _setIdAsyncs[teamID];
            }

            var team = Get(teamID);
            if (team == null)
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.TeamNotFound);
            }

            if (!Joined.Contains(team))
            {
                return Async<ResponseCodes>.MakePrecompleted(ResponseCodes.InvalidRequest);
            }

            var async = new Async<ResponseCodes>();
            _setIdAsyncs.Add(teamID, async);

            var message = new TeamMessage(TeamMessage.Identifiers.SetId, ResponseCodes.Success, teamID, newTeamId.ToString());
            Send(message);

            return async;
        }

        /// <summary>
        /// Returns any and all teams that this player is joined to.
        /// </summary>
        public ITeam[] Joined
        {
            // Computed from the current list on every access, so it reflects the latest sync and
            // allocates a new array each time.
            get { return All.Where(x => x.ControlledByClient(_client.localPlayerId)).ToArray(); }
        }

        public Action OnChanged { get; set; }


        public ITeam[] All => _container.All;
        public ITeam Get(int teamID) { return _container.Get(teamID); }
        public int Count => _container.Count;

        public ITeam[] GetAllForPlayer(int clientID)
        {
            return _container.All.Where(x => x.ControlledByClient(clientID)).ToArray();
        }

        public bool IsPlayerInTeam(int clientID, int teamID)
        {
            return _container.All.Any(x => x.TeamID == teamID && x.ControlledByClient(clientID));
        }
    }

    /// <summary>
    /// Host-side team list that also keeps one password entry per team. The entries live outside
    /// the teams, so teams can be sent to clients without them.
    /// </summary>
    [Serializable]
    internal class ServerTeamContainer : TeamContainer
    {
        [Serializable]
        public class PasswordContainer
        {
            public int TeamID;
            public string Password;

            public PasswordContainer(int teamID)
            {
                TeamID = teamID;
                Password = string.Empty;
            }
        }

        [SerializeField]
        private List<PasswordContainer> _passwords;

        /// <summary>
        /// Missing password entries default to an empty list, so the password lookups below work on
        /// a fresh container.
        /// </summary>
        public ServerTeamContainer(int nextTeamID = 0, List<Team> teams = null, List<PasswordContainer> passwords = null) : base(nextTeamID, teams)
        {
            _passwords = passwords ?? new List<PasswordContainer>();
        }

        /// <summary>
        /// Takes the next free ID and then advances it.
        /// </summary>
        public override Team Add()
        {
            while (Contains(_nextTeamID)) _nextTeamID++;
            var team = Add(_nextTeamID);
            _nextTeamID++;
            return team;
        }

        /// <summary>
        /// Adds a new team with the given name.
        /// </summary>
        /// <returns>Returns the added team.</returns>
        public Team Add(string name)
        {
            // Assumes Add() succeeded; a null team here would throw on the name assignment.
            var team = Add();
            team.Name = name;
            return team;
        }

        /// <summary>
        /// Adds the given team to the end of the list along with an empty password.
        /// </summary>
        /// <returns>The added team, which one can then modify.</returns>
        public Team Add(Team team)
        {
            _teams.Add(team);
            _passwords.Add(new PasswordContainer(team.TeamID));
            return team;
        }

        /// <summary>
        /// Adds a new team with the given ID along with an empty password.
        /// </summary>
        /// <param name="teamID">The ID of the team to add</param>
        /// <returns>Returns the added team, or <c>null</c> if it could not be added.</returns>
        public override Team Add(int teamID)
        {
            // The password entry is added only when the base accepted the team, keeping one entry
            // per stored team.
            var team = base.Add(teamID);
            if (team != null)
            {
                _passwords.Add(new PasswordContainer(teamID));
            }

            return team;
        }

        public override bool Remove(int teamID)
        {
            // The password entry is removed only after the team itself was removed.
            var success = base.Remove(teamID);
            if (success)
            {
                var passwordIndex = _passwords.FindIndex(x => x.TeamID == teamID);
                if (passwordIndex >= 0)
                {
                    _passwords.RemoveAt(passwordIndex);
                }
            }

            return success;
        }

        public bool SetPassword(int teamID, string password)
        {
            // SingleOrDefault throws if two entries share the team ID, so the one-entry-per-team
            // rule must hold.
            var passwordContainer = _passwords.SingleOrDefault(x => x.TeamID == teamID);
            if (passwordContainer != null)
            {
                passwordContainer.Password = password;
                // An empty password clears the protected flag, so "" means no password. This
                // throws if an entry exists without a matching team.
                Get(teamID).IsPasswordProtected = password != "";

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives a team a new ID; its password entry moves with it.
        /// </summary>
        public void SetTeamId(int teamID, int newTeamID)
        {
            Get(teamID).SetTeamId(newTeamID);
            _passwords.Single(x => x.TeamID == teamID).TeamID = newTeamID;
        }

        public bool CheckPassword(int teamID, string password)
        {
            // Unknown teams fail the check. A team with no password accepts only the empty string,
            // which matches Join's default argument.
            var passwordContainer = _passwords.SingleOrDefault(x => x.TeamID == teamID);
            if (passwordContainer != null)
            {
                return passwordContainer.Password == password;
            }

            return false;
        }
    }
}
