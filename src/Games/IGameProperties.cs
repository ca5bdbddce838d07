/*
 * Defines the contract for a game's shared properties: typed reads by string key, asynchronous Set
 * and Remove that each return an Async<AsyncResponse>, per-key update callbacks alongside a
 * general OnUpdated action, and named room, room-info, match-making and PlayStation session
 * fields.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.Networking.Games
{
    public interface IGameProperties
    {
        Action OnUpdated { get; set; }
        T Get<T>(string key);
        void RegisterForUpdates(string key, Action callback);
        /// <summary>
        /// Takes only the callback, with no key.
        /// </summary>
        void UnregisterForUpdates(Action callback);
        /// <summary>
        /// set a value for the game
        /// </summary>
        Async<AsyncResponse> Set(string key, object value);
        Async<AsyncResponse> Remove(string key);

        #region RoomProperties
        bool isVisible { get; set; }
        bool isInviteOnly { get; set; }
        bool isOpen { get; set; }
        int maxPlayers { get; set; }
        #endregion

        #region RoomInfo
        int playerCount { get; }
        int averageEloRating { get; }
        #endregion

        #region Unknown
        string gameId { get; }
        #endregion

        #region Match Making
        string gameName { get; set; }
        string platformName { get; set; }
        /// <summary>
        /// Getter only, unlike the other match-making fields.
        /// </summary>
        byte gameType { get; }
        byte crossplayRealm { get; set; }
        #endregion

        #region PlayStation 
        // Only relevant for PlayStation
        string psSessionID { get; set; }
        #endregion
    }
}
